/*
 * Wraps Stack<T> so that Push, Pop and Clear raise CollectionChanged followed by a PropertyChanged
 * for Count, letting bound views follow the stack. The methods hide rather than override the base
 * ones, so calls made through a plain Stack<T> reference change the stack without notification.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Termostat.Unit
{
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public ObservableStack() { }

        /// <summary>
        /// Items are pushed in enumeration order, so the last one ends on top; no events are raised
        /// while constructing.
        /// </summary>
        public ObservableStack(IEnumerable<T> collection)
        {
            foreach (T item in collection)
                base.Push(item);
        }

        public ObservableStack(List<T> list)
        {
            foreach (T item in list)
                base.Push(item);
        }

        public virtual void Clear()
        {
            base.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual new T Pop()
        {
            // On an empty stack base.Pop throws before any event is raised.
            T item = base.Pop();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return item;
        }

        public virtual new void Push(T item)
        {
            base.Push(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }

        protected virtual new event PropertyChangedEventHandler PropertyChanged;
        protected virtual new void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e);
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Forwards to the protected PropertyChanged event, so outside subscribers receive the
        /// Count notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
    }
}
