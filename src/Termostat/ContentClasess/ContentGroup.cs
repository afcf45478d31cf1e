/*
 * Base for a settings group. Subclasses register content items through Add, and the group listens
 * to each item's PropertyChanged. When an item's HasError changes, the group recomputes its own
 * HasError as true if any item has an error, and raises both PropertyChanged and eHAS_Error.
 * Unchanged resets every registered item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Termostat.Common;
using UEventPools;

namespace Termostat.ContentClasess
{
    /// <summary>
    /// Группа значений настройки: общий признак ошибки (событие eHAS_Error), признак изменения, сброс изменений.
    /// </summary>
    public class ContentGroup : BaseModel
    {
        public delegate void ContentErrorHandler(object sender, ElementEventArgs eventArgs);

        public event ContentErrorHandler eHAS_Error;

        /// <summary>
        /// Only items added through Add are subscribed. An item put into this list directly is not
        /// watched for errors.
        /// </summary>
        protected readonly List<IEXTContent> items = new List<IEXTContent>();
        private bool _HasError;

        public bool HasError
        {
            get { return _HasError; }
            set
            {
                _HasError = value;
                OnPropertyChanged(() => HasError);
                // Fires on every assignment, even when the value is the same, so subscribers see
                // each recomputation.
                eHAS_Error?.Invoke(this, new ElementEventArgs(value));
            }
        }

        /// <summary>
        /// Добавляет значение в группу: его ошибка становится ошибкой группы.
        /// </summary>
        protected T Add<T>(T item) where T : BaseModel, IEXTContent
        {
            items.Add(item);
            item.PropertyChanged += Item_PropertyChanged;
            return item;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Scanning all items means that one item clearing its error leaves the group in error
            // while another item still has one.
            if (e.PropertyName == nameof(HasError))
                HasError = items.Exists(i => i.HasError);
        }

        /// <summary>
        /// Изменено ли хоть одно из значений.
        /// </summary>
        protected static bool Changed(params IEXTContent[] list)
        {
            // Checks only the items passed in, not the whole list, so a subclass can test a chosen
            // subset. An empty call returns false.
            foreach (IEXTContent item in list)
                if (item.HasChanged) return true;
            return false;
        }

        public virtual void Unchanged()
        {
            foreach (IEXTContent item in items)
                item.Unchanged();
        }
    }
}
