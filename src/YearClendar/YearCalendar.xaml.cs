namespace YearClendar
{
    /// <summary>
    /// Календарь года; DataContext - YearModel (Tabitem).
    /// </summary>
    public partial class YearCalendar
    {
        public YearCalendar()
        {
            InitializeComponent();
        }
    }
}
