using System;
using System.Collections.Generic;
using Termostat.Common;

namespace MonthCalendar.Model
{
    /// <summary>
    /// Месяц календаря: дни месяца и отмеченные из них.
    /// </summary>
    public class MonthModel : BaseModel
    {
        public MonthModel()
        {
            SelectedDays = new Dictionary<DateTime, SelectDayElemet>();
        }

        /// <summary>
        /// Первое число месяца.
        /// </summary>
        public DateTime WorkMonth { get; set; }

        /// <summary>
        /// Отмеченные дни (дата без времени).
        /// </summary>
        public IDictionary<DateTime, SelectDayElemet> SelectedDays { get; private set; }

        /// <summary>
        /// Столбец первого числа (неделя с понедельника).
        /// </summary>
        public int FirstColumn
        {
            get { return ((int)WorkMonth.DayOfWeek + 6) % 7; }
        }

        /// <summary>
        /// Дни месяца по порядку; Value - отметка дня или null.
        /// </summary>
        public List<KeyValuePair<DateTime, SelectDayElemet>> Days
        {
            get
            {
                var res = new List<KeyValuePair<DateTime, SelectDayElemet>>();
                for (int d = 1; d <= DateTime.DaysInMonth(WorkMonth.Year, WorkMonth.Month); d++)
                {
                    var day = new DateTime(WorkMonth.Year, WorkMonth.Month, d);
                    SelectDayElemet val;
                    SelectedDays.TryGetValue(day, out val);
                    res.Add(new KeyValuePair<DateTime, SelectDayElemet>(day, val));
                }
                return res;
            }
        }

        /// <summary>
        /// Обновить вид после изменения отметок.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(() => Days);
        }
    }
}
