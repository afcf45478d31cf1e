using Termostat.Common;
using Termostat.ContentClasess;

namespace Termostat.Unit
{
    /// <summary>
    /// Точка калибровки: значение сигнала в точке и итог записи ее в прибор.
    /// </summary>
    public class GraduationPoint : BaseModel
    {
        private bool _WasSaveValid;
        private int _SaveCount;

        public GraduationPoint(int ch, float value, bool isMin)
        {
            Value = new FloatContent(value, isMin ? "Первая точка" : "Вторая точка", "{0:#0.##}", ch);
        }

        public FloatContent Value { get; }

        /// <summary>
        /// Последняя запись точки прошла без ошибки.
        /// </summary>
        public bool WasSaveValid
        {
            get { return _WasSaveValid; }
            set { _WasSaveValid = value; OnPropertyChanged(() => WasSaveValid); }
        }

        /// <summary>
        /// Сколько раз точка записана.
        /// </summary>
        public int SaveCount
        {
            get { return _SaveCount; }
            set { _SaveCount = value; OnPropertyChanged(() => SaveCount); }
        }
    }
}
