namespace MonthCalendar
{
    /// <summary>
    /// Отмеченный день календаря: номер диапазона, цвет фона и цвет текста (строки вида "#AARRGGBB").
    /// </summary>
    public class SelectDayElemet
    {
        public SelectDayElemet(int num, string brush, string fg)
        {
            NUM = num;
            Brush = brush;
            Foreground = fg;
        }

        public int NUM { get; private set; }
        public string Brush { get; private set; }
        public string Foreground { get; private set; }
    }
}
