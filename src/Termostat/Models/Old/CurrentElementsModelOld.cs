namespace Termostat.Models.Old
{
    /// <summary>
    /// Модель текущих значений старой прошивки ТМ-710 (страница CurrentDataOld): текущий блок тот же, что у ТМ-710.
    /// </summary>
    public class CurrentElementsModelOld : CurrentElementsBaseModel
    {
    }
}
