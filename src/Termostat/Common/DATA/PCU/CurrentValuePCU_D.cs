namespace Termostat.Common.DATA.PCU
{
    /// <summary>
    /// Диагностические значения БУН: коды АЦП каналов, текущие значения и константа таймера.
    /// </summary>
    public class CurrentValuePCU_D
    {
        public uint[] adc = new uint[5];
        public CurrentValuePCUL Current = new CurrentValuePCUL();
        public uint TimerK;
    }
}
