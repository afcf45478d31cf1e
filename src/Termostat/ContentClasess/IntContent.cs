using System;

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

        public IntContent(int value, string name, int index) : this(value, name, int.MinValue, int.MaxValue, index)
        {
        }

        public int Min { get; set; }
        public int Max { get; set; }

        /// <summary>
        /// Значение меняется только шагом (выбор из списка).
        /// </summary>
        public bool OnlyOneStep { get; set; }

        /// <summary>
        /// Текст значения и прочитанного значения для показа (например "Pt100").
        /// </summary>
        public Func<string> FunctionStrGetVal { get; set; }
        public Func<string> FunctionStrGetPreVal { get; set; }

        public int GetValue()
        {
            return Value;
        }

        public int GetPreValue()
        {
            return PrevValue;
        }

        public override bool Validate(int value)
        {
            return value >= Min && value <= Max;
        }
    }
}
