namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Параметры прогресса чтения архива для строки состояния.
    /// </summary>
    public class ArchProgressParam
    {
        public ArchProgressParam(double min, double max, bool needVisibleProgress, int head)
        {
            Min = min;
            Max = max;
            NeedVisibleProgress = needVisibleProgress;
            this.head = head;
        }

        public double Min { get; }
        public double Max { get; }
        public bool NeedVisibleProgress { get; }

        /// <summary>
        /// Номер БУН: 1 - БУН1 или автономный, 2 - БУН2; 0 - сам ТМ-710.
        /// </summary>
        public int head { get; }
    }
}
