using Termostat.Common.Interfaces;
using Termostat.Interfaces;

namespace Termostat
{
    /// <summary>
    /// Текущее подключение: устройство, его тип и драйверы
    /// ([0] ТМ-710, [1]/[2] БУН1/БУН2 за ТМ-710, [3] автономный БУН).
    /// </summary>
    internal class Connection : IConnection
    {
        public IDev DEV { get; set; }
        public ConnectionType TypeOfConnetion { get; set; }
        public IDriver[] DevDrivers { get; set; }
    }
}
