namespace Termostat.ContentClasess
{
    /// <summary>
    /// Целое значение настройки в границах Min..Max.
    /// </summary>
    public class IntContent : EXTContent<int>
    {
        public IntContent(int value, string name, int min, int max, int index) : base(value, name, index)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }
        public int Max { get; set; }

        public override bool Validate(int value)
        {
            return value >= Min && value <= Max;
        }
    }
}
