namespace Termostat.Models
{
    /// <summary>
    /// Модель архива НС старой прошивки ТМ-710 (драйвер 0; страница ArchivesNSOld): архив тот же, что у ТМ-710.
    /// </summary>
    public class NsArchModel : NsArchBaseModel
    {
    }
}
