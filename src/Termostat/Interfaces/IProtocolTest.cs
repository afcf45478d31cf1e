/*
 * Mirrors IProtocol without its archive requests. Open and Close require the type argument because
 * it has no default of zero. ValidateDev returns a ConnectionType instead of a bool.
 */
using System;
using System.ComponentModel;
using Termostat.Common.Interfaces;

namespace Termostat.Interfaces
{
    public interface IProtocolTest:INotifyPropertyChanged,IDisposable
    {
        int ERRNO { get; set; }
        bool HasError { get; set; }
        /// <summary>
        /// Callers must always pass type here, unlike IProtocol, where Open() alone compiles.
        /// </summary>
        bool Open(int type);
        bool Open_();
        bool Close(int type);
        bool IsActive();
        void Dispose();
        IDev Device { get; set; }
        byte[] ReadBytesMassive(ushort start, ushort registers);
        byte[] ReadBytesMassive_not_reopen(ushort start, ushort registers);
        bool WriteMassive(ushort start, byte[] value, bool NeedTransposition);
        bool WritenoConvBytes(byte address, ushort start, ushort registers, ushort[] values);
        byte[] GetSheetNOC(ushort sheetnum);
        byte[] Creatheader();
        ConnectionType ValidateDev();

        string BusStatus { get; set; }

        byte[] ReadSheetOffset(ushort i);
        bool WriteMassiveNotReopen(ushort start, byte[] value, bool NeedTransposition);
    }
}
