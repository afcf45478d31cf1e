namespace Termostat.ContentClasess
{
    /// <summary>
    /// Признак (флажок) настройки с подписью Content.
    /// </summary>
    public class BoolContent : EXTContent<bool>
    {
        public BoolContent() : base(false, "", 0)
        {
        }

        /// <param name="toolTip">подсказка (в программе всегда пуста, не хранится)</param>
        public BoolContent(bool value, string name, string content, string toolTip, int index) : base(value, name, index)
        {
            Content = content;
        }

        public BoolContent(BoolContent copy) : base(copy.Value, copy.Name, copy.indexarray_2)
        {
            _PrevValue = copy.PrevValue;
            _HasChanged = copy.HasChanged;
            Content = copy.Content;
        }

        public string Content { get; set; }

        /// <summary>
        /// Номер признака в таблице изменений владельца (то же, что indexarray_2).
        /// </summary>
        public int indexarray
        {
            get { return indexarray_2; }
            set { indexarray_2 = value; }
        }

        public override bool Validate(bool value)
        {
            return true;
        }
    }
}
