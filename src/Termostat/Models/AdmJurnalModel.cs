namespace Termostat.Models
{
    /// <summary>
    /// Модель журнала событий ТМ-710 (драйвер 0; страница AdminEventLogOld).
    /// </summary>
    public class AdmJurnalModel : AdmJurnalBaseModel
    {
    }
}
