using Termostat.Unit;

namespace Termostat.Win.models
{
    /// <summary>
    /// Правка диапазона режима экономии 3: диапазон (Value) и его копия до правки (_base) для отмены.
    /// </summary>
    public class Mode3RangeEditModel
    {
        public Mode3RangeEditModel() : this(new EconomyTHRande())
        {
        }

        public Mode3RangeEditModel(EconomyTHRande value)
        {
            Value = value;
            _base = new EconomyTHRande();
            _base.ECopy(value);
        }

        public EconomyTHRande Value { get; private set; }

        /// <summary>
        /// Диапазон до правки.
        /// </summary>
        public readonly EconomyTHRande _base;
    }
}
