/*
 * A device driver that holds its connection type and two protocol objects. It reads settings,
 * identity, serial number, current values and archives from a device. It also exposes values and
 * flags that drive a progress display. Archive reads come in pairs: a range method and a data
 * method for the hour, NS and JAS archives.
 */
using Termostat.Common.Interfaces;

namespace Termostat.Interfaces
{
    /// <summary>
    /// Драйвер.
    /// </summary>
    public interface IDriver
    {
        bool isitUse { get; set; }
        ConnectionType TypeOfConnetion { get; set; }
        IProtocol WorkProtocol { get; set; }
        IProtocol InOutProtocol { get; set; }

        /// <summary>
        /// Устанавливает протокол. Перед доступом к протоколу обязательно!
        /// </summary>
        void SetProtocol(ConnectionType Connect, IDev _dev);

        void MSG(IProtocol result);
        string WorkFileName { get; set; }
        void GetSettings();
        void LoadDefaultSettings();
        void StopSettinsRead();
        void SetSetting();
        void SetConnectParamToDev();
        void CopyTo();
        /// <summary>
        /// Current, Min and Max, together with iCount and the visibility flags below, hold the
        /// progress state of a running operation for display.
        /// </summary>
        double Current { get; set; }
        bool NeedVisibleProgress { get; set; }
        double Min { get; set; }
        double Max { get; set; }
        int iCount { get; set; }
        bool NeedVisibleLabel { get; set; }
        bool NeedVisibleProgressToolTip { get; set; }
        void GetID_Info();
        string ReadSerNum();
        void SetSerNum(string Value);
        void Iopen();
        void IClose();
        void GetCurrentValue();

        void GetFCurrentValue();

        void StatusFlagValue();

        void GetHourArchivRange();

        void GetHourArchiv();

        void GetNSArchivRange();

        void GetNSArchiv();

        void GetJASArchivRange();

        void GetJASArchiv();

        void CreateFile();
    }
}
