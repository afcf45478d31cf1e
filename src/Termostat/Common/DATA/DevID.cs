namespace Termostat.Common.DATA
{
    /// <summary>
    /// Идентификационные данные прибора.
    /// </summary>
    public class DevID
    {
        public string CRCPO;
        public string versDevPO;
        public string SerNum;
        public string CRCMH;
    }
}
