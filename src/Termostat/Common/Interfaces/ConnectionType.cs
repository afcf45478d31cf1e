namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Тип подключения: нет связи, прибор по COM-порту, файл прибора.
    /// </summary>
    public enum ConnectionType
    {
        noConnect,
        noConnect_,
        noConnect_24,
        Dev710,
        Dev710new,
        Dev710_2,
        Dev710_23,
        Dev710_24,
        DevPCU,
        File710,
        File710_2,
        File710_23,
        File710_24,
        FilePCU,
        Dev710Old,
        File710Old
    }
}
