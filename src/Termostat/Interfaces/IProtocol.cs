/*
 * A device protocol that raises property-change notifications and can be disposed. It opens and
 * closes a link and reads and writes byte arrays from a ushort start. Archive, sheet and header
 * requests also return raw bytes.
 */
using System;
using System.ComponentModel;
using Termostat.Common.Interfaces;

namespace Termostat.Interfaces
{
    public interface IProtocol : INotifyPropertyChanged, IDisposable
    {
        int ERRNO { get; set; }
        bool HasError { get; set; }
        bool Open(int type = 0);
        bool Open_();
        bool Close(int type = 0);
        bool IsActive();
        /// <summary>
        /// IDisposable already declares Dispose, so a single public Dispose in an implementing
        /// class satisfies both declarations.
        /// </summary>
        void Dispose();
        IDev Device { get; set; }
        byte[] ReadBytesMassive(ushort start, ushort registers);
        /// <summary>
        /// ReadBytesMassive and WriteMassive each have a not-reopen counterpart with the same
        /// parameters.
        /// </summary>
        byte[] ReadBytesMassive_not_reopen(ushort start, ushort registers);

        bool WriteMassive(ushort start, byte[] value, bool NeedTransposition);
        bool WritenoConvBytes(byte address, ushort start, ushort registers, ushort[] values);
        byte[] GetArhiveNOC(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime);
        byte[] GetSheetNOC(ushort sheetnum);
        byte[] Creatheader();
        byte[] GetArhive(ushort TypeRequest, byte TypeArch, byte Channel, byte[] DateTime);
        /// <summary>
        /// This overload takes a nullable DateTime instead of raw date bytes and a channel.
        /// </summary>
        byte[] GetArhive(DateTime? begin, ushort TypeRequest, byte TypeArch);
        bool ValidateDev();

        string BusStatus { get; set; }

        byte[] ReadSheetOffset(ushort i);
        bool WriteMassiveNotReopen(ushort start, byte[] value, bool NeedTransposition);
    }
}
