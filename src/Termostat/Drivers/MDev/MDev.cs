/*
 * Holds the serial-port parameters of a device connection and moves them between one settings
 * section and this object. The constructor loads them at once, so a new instance already carries
 * the stored port, baud rate and address. The window path passes this same instance to a settings
 * window, and SaveParams writes the current values back under the same keys.
 */
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Termostat.Win;

namespace Termostat.Drivers.MDev
{
    /// <summary>
    /// Прибор на COM-порту: порт, скорость и адрес ModBus (секция ComPortSettings в config.xml).
    /// </summary>
    public class MDev : IDev
    {
        public const string Section = "ComPortSettings";

        public MDev(IUniversalSettings __Settings)
        {
            Settings = __Settings;
            LoadParams();
        }

        public ConnectionType CT { get; set; }
        public IUniversalSettings Settings { get; set; }
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public byte Adress { get; set; }

        /// <summary>
        /// Параметры порта из настроек (по умолчанию 19200, адрес 1).
        /// </summary>
        public void LoadParams()
        {
            PortName = Settings.Getbykey(Section, "PortName");
            int baud = Settings.GetIntFromSettings(Section, "BaudRate");
            // A missing or non-positive stored value falls back to 19200. For example, 0 gives
            // 19200, while 9600 stays 9600.
            BaudRate = baud > 0 ? baud : 19200;
            int adress = Settings.GetIntFromSettings(Section, "Adress");
            // Only 1..247, the ModBus slave address range, is kept, so the cast to byte never
            // truncates. A stored 0, 248 or a negative number becomes 1.
            Adress = adress > 0 && adress < 248 ? (byte)adress : (byte)1;
        }

        /// <summary>
        /// Параметры порта в настройках.
        /// </summary>
        public void SaveParams()
        {
            Settings.Setbykey(Section, "PortName", PortName);
            Settings.Setbykey(Section, "BaudRate", BaudRate.ToString());
            Settings.Setbykey(Section, "Adress", Adress.ToString());
        }

        /// <summary>
        /// Параметры порта в окне.
        /// </summary>
        public bool SetConectSettings()
        {
            // ShowDialog returns bool?, so comparing with true turns both false and null into a
            // false result.
            return new ConnectSettingsWindow(this, "Подключение к прибору").ShowDialog() == true;
        }

        public bool SetConectSettings_()
        {
            LoadParams();
            // Reloads from settings without a window and succeeds only when a port name is stored;
            // both null and an empty name give false.
            return !string.IsNullOrEmpty(PortName);
        }

        public void Dispose()
        {
        }
    }
}
