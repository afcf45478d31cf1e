namespace Termostat.ContentClasess
{
    /// <summary>
    /// Интерфейс "сложной" (такой как, счетчики, компонентные, а не просто вещественные)сущности.
    /// </summary>
    public interface IEXTContent
    {
        int indexarray_2 { get; set; }
        bool HasError { get;set; }
        bool HasChanged { get;set; }
        string Name { get; set; }
        void Undo();
        void Redo();
        void Clear();
        void TruncateHistory();
        bool CanUndo { get; }
        bool CanRedo { get; }

        // describes a value-pair
        object Value_2 { get; set; }
        /// <summary>
        /// These are object-typed, so value types are boxed, and == compares references. Use Equals
        /// to compare values.
        /// </summary>
        object PrevValue_2 { get; set; }
        void Unchanged();
    }
}
