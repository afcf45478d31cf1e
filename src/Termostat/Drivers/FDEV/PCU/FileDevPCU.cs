/*
 * Device file for a PCU instrument; it differs from its base class only in the connection type it
 * assigns in OnCreate.
 */
using Termostat.Common.Interfaces;

namespace Termostat.Drivers.FDEV.PCU
{
    /// <summary>
    /// Файл БУН.
    /// </summary>
    public class FileDevPCU : FileDev
    {
        public override void OnCreate()
        {
            // Assigns the protected field directly instead of going through the CT property.
            _CT = ConnectionType.FilePCU;
        }

        public FileDevPCU(IUniversalSettings __Settings) : base(__Settings)
        {
        }
    }
}
