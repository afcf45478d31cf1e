namespace Termostat.Common.DATA.Base
{
    /// <summary>
    /// Схема в списке выбора: номер и название.
    /// </summary>
    public class DlShemaB
    {
        public int num { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Элемент списка выбора для этой схемы.
        /// </summary>
        public virtual DlShemaB BackCopy()
        {
            return this;
        }
    }
}
