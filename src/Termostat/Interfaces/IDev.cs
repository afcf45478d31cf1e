/*
 * A disposable device carrying its connection type and settings, with two methods that apply
 * connection settings.
 */
using System;
using Termostat.Common.Interfaces;

namespace Termostat.Interfaces
{
    /// <summary>
    ///  Внешний интерфейс Устройства.
    /// </summary>
    public interface IDev : IDisposable
    {
        ConnectionType CT { get; set; }
        IUniversalSettings Settings { get; set; }
        bool SetConectSettings();
        bool SetConectSettings_();
    }

}
