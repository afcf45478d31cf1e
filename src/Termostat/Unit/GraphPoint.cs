using System;

namespace Termostat.Unit
{
    /// <summary>
    /// Точка графика: время и значение.
    /// </summary>
    public class GraphPoint
    {
        public GraphPoint(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

        public DateTime Date { get; }
        public double Value { get; }
    }
}
