namespace Termostat.ContentClasess
{
    /// <summary>
    /// Номера (indexarray_2) значений страницы диагностики ТМ-710.
    /// </summary>
    public static class ContentID
    {
        public const int PERIOD = 0;
        public const int TIMEOUT = 1;
        public const int VALUE06 = 6;
        public const int VALUE07 = 7;
    }
}
