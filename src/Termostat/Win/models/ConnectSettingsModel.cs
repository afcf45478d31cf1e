/*
 * Editing model for the serial connection of an MDev device. It starts from the device's current
 * port, baud rate and address, and offers the free COM ports and a fixed set of baud rates. Only
 * after validation does it write the values back to the device and call SaveParams.
 */
using System.Collections.Generic;
using Common.ModBusBase;
using Termostat.Common;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Unversal.Interfaces;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Win.models
{
    /// <summary>
    /// Параметры COM-порта прибора: порт, скорость, адрес ModBus.
    /// </summary>
    public class ConnectSettingsModel : BaseModel
    {
        private readonly Drivers.MDev.MDev _dev;

        public ConnectSettingsModel(IDev dev) : this(dev, "Параметры соединения")
        {
        }

        public ConnectSettingsModel(IDev dev, string header)
        {
            // Only MDev devices are supported; any other IDev fails this cast.
            _dev = (Drivers.MDev.MDev)dev;
            Header = header;
            Ports = ComPort.GetFreeComsNameCollection();
            PortName = _dev.PortName;
            BaudRate = _dev.BaudRate;
            Adress = _dev.Adress;
        }

        public string Header { get; set; }
        public List<string> Ports { get; }
        /// <summary>
        /// These are the baud rates offered for selection; BaudRate itself is not checked against
        /// this list.
        /// </summary>
        public List<int> BaudRates { get; } = new List<int> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int Adress { get; set; }

        /// <summary>
        /// Проверяет параметры и сохраняет их в приборе и настройках.
        /// </summary>
        public bool SetValue()
        {
            if (string.IsNullOrWhiteSpace(PortName))
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Не выбран COM-порт", Header, MsgType.Warning);
                return false;
            }
            // 1 to 247 is the ModBus slave address range, which also makes the byte cast below
            // lossless.
            if (Adress < 1 || Adress > 247)
            {
                Singleton<AppContext>.Instance.ErrorReportMSG("Адрес прибора должен быть от 1 до 247", Header, MsgType.Warning);
                return false;
            }
            // The device is changed only after both checks pass, so a rejected input leaves it
            // untouched.
            _dev.PortName = PortName.Trim();
            _dev.BaudRate = BaudRate;
            _dev.Adress = (byte)Adress;
            _dev.SaveParams();
            return true;
        }
    }
}
