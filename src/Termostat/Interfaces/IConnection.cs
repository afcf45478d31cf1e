/*
 * Links one device to a connection type and an array of drivers.
 */
using Termostat.Common.Interfaces;

namespace Termostat.Interfaces
{
    internal interface IConnection
    {
        IDev DEV { get; set; }
        ConnectionType TypeOfConnetion { get; set; }
        IDriver[] DevDrivers { get; set; }
    }
}
