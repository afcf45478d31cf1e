namespace Termostat.Common.DATA.Base
{
    /// <summary>
    /// Датчик схемы: назначение, включен ли по умолчанию, можно ли его отключить.
    /// </summary>
    public class DIk
    {
        public string Text { get; set; }
        public bool isEnabled { get; set; }
        public bool Coulditbedisabled { get; set; }
    }
}
