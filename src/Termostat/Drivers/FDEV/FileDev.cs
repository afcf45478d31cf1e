/*
 * A file-based device driver that sets its connection type to File710 in OnCreate and takes both
 * its file name and default file name from one settings entry.
 */
using System;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Termostat.units;
using Unversal.Interfaces;

namespace Termostat.Drivers.FDEV
{
    public class FileDev : FDevBase
    {

        public override void OnCreate()
        {
            _CT = Termostat.Common.Interfaces.ConnectionType.File710;
        }

        public FileDev(Termostat.Common.Interfaces.IUniversalSettings __Settings) : base(__Settings)
        {


        }

        public override void LoadParams()
        {
            Filename = Singleton<Termostat.units.AppContext>.Instance.iuniversalSettings.Getbykey("FileDevSettings", "FileName");
            // Reads the same section and key as Filename, so both fields hold the same value right
            // after LoadParams.
            defaultFilename = Singleton<Termostat.units.AppContext>.Instance.iuniversalSettings.Getbykey("FileDevSettings", "FileName");
        }
    }



}
