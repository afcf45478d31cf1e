/*
 * Holds a float setting whose Validate accepts the inclusive range Min..Max. All constructors
 * chain to the six-argument one, with float.MinValue..float.MaxValue and "{0:#0.#}" as defaults.
 */
namespace Termostat.ContentClasess
{
    /// <summary>
    /// Вещественное значение настройки в границах Min..Max с форматом показа.
    /// </summary>
    public class FloatContent : EXTContent<float>
    {
        public FloatContent() : this(0, "", float.MinValue, float.MaxValue, "{0:#0.#}", 0)
        {
        }

        public FloatContent(float value, string name, string format, int index) : this(value, name, float.MinValue, float.MaxValue, format, index)
        {
        }

        public FloatContent(float value, string name, float min, float max, int index) : this(value, name, min, max, "{0:#0.#}", index)
        {
        }

        public FloatContent(float value, string name, float min, float max, string format, int index) : base(value, name, index)
        {
            Min = min;
            Max = max;
            Format = format;
        }

        public float Min { get; set; }
        public float Max { get; set; }
        public string Format { get; set; }

        public override bool Validate(float value)
        {
            // Both ends are inclusive. NaN fails both comparisons, so it is rejected.
            return value >= Min && value <= Max;
        }
    }
}
