namespace Termostat.Models.Old
{
    using System.Data;

    /// <summary>
    /// Модель часового архива старой прошивки ТМ-710 (страница HourlyArchivesOld): запись часа та же, что у ТМ-710,
    /// строки таблицы - Archives.
    /// </summary>
    public class HourArchModelOld : HourArchModel
    {
        /// <summary>
        /// Строки архива (таблица MainTable).
        /// </summary>
        public DataTable Archives
        {
            get { return MainTable; }
        }

        protected override void Fill()
        {
            base.Fill();
            OnPropertyChanged(() => Archives);
        }
    }
}
