/*
 * One byte chunk with its write offset, pending-write flag and number.
 */
namespace Termostat.Common.DATA
{
    public struct WritePart
    {
        public byte[] part;
        public ushort WriteOffset;
        public bool NeedRecorded;
        public int Num;
    }
}
