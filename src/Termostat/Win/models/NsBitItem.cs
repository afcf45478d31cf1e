namespace Termostat.Win.models
{
    /// <summary>
    /// Бит маски НС: текст НС и отметка.
    /// </summary>
    public class NsBitItem
    {
        public string Text { get; set; }
        public bool IsChecked { get; set; }
    }
}
