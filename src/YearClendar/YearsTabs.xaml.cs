namespace YearClendar
{
    /// <summary>
    /// Вкладки лет календаря; DataContext - YearsTabsModel.
    /// </summary>
    public partial class YearsTabs
    {
        public YearsTabs()
        {
            InitializeComponent();
        }
    }
}
