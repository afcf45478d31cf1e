using System.Linq;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using UEventPools;
using AppContext = Termostat.units.AppContext;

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

        /// <summary>
        /// Подключает все драйверы к устройству dev типа type. Если драйвер не принял подключение (его протокол
        /// остался прежним), сообщение уже показано им, и программа остается без подключения.
        /// У старой прошивки ТМ-710 (Dev710Old, File710Old) нет БУН: драйверы БУН остаются без связи (noConnect_24).
        /// </summary>
        public bool Connect(ConnectionType type, IDev dev)
        {
            AppContext ctx = AppContext.Instance;
            foreach (IDriver driver in DevDrivers.Where(d => d != null))
            {
                IProtocol before = driver.InOutProtocol;
                ConnectionType own = type.ToString().EndsWith("Old") && !(driver is Drivers.DriverBase710) ? ConnectionType.noConnect_24 : type;
                driver.SetProtocol(own, dev);
                if (driver.InOutProtocol == before || driver.InOutProtocol.Device.CT != own)
                {
                    if (type != ConnectionType.noConnect_24) Connect(ConnectionType.noConnect_24, null);
                    return false;
                }
            }
            ctx.CT = type;
            DEV = dev;
            TypeOfConnetion = type;
            ctx.GlobalProperty.SetValuebykey("iConnection", this);
            ctx.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnConnect.ToString());
            ctx.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.ReConnect.ToString());
            return true;
        }
    }
}
