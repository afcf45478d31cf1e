/*
 * A settings value that is edited, checked and tracked against the value read from the device.
 * Assigning Value runs the subclass's Validate, rejects bad input by raising HasError only,
 * ignores an unchanged value, and otherwise records the old value for undo before SetValue stores
 * it and Update recomputes both flags against PrevValue. Undo, Redo and Clear also go through
 * SetValue, so they recompute both flags the same way. SetValue_n and SetPrevValue1 load device or
 * file values by writing the flag fields directly, so only property notifications fire, not
 * eHAS_Changed or eHAS_Error.
 */
using System.Collections.Generic;
using Termostat.Common;
using Termostat.Unit;
using UEventPools;

namespace Termostat.ContentClasess
{
    /// <summary>
    /// Значение настройки с проверкой, признаками изменения и ошибки и историей (отмена, повтор).
    /// </summary>
    public abstract class EXTContent<T> : BaseModel, IEXTContent
    {
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);
        public delegate void ContentErrorHandler(object sender, ElementEventArgs eventArgs);

        public event ContentChangedHandler eHAS_Changed;
        public event ContentErrorHandler eHAS_Error;

        protected T _Value;
        protected T _PrevValue;
        protected bool _HasError;
        protected bool _HasChanged;
        /// <summary>
        /// Undo holds the values displaced by edits and redo holds the values displaced by Undo;
        /// Undo and Redo move the current value between the two stacks.
        /// </summary>
        protected readonly ObservableStack<T> _undo = new ObservableStack<T>();
        protected readonly ObservableStack<T> _redo = new ObservableStack<T>();

        protected EXTContent(T value, string name, int index)
        {
            _Value = value;
            _PrevValue = value;
            Name = name;
            indexarray_2 = index;
        }

        public int indexarray_2 { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Значение; неверное не принимается (HasError), при изменении сообщает об изменении.
        /// </summary>
        public T Value
        {
            get { return _Value; }
            set
            {
                // A rejected value is not stored, so Value keeps the last accepted one: an
                // IntContent with Max 10 given 12 sets HasError and still reads its old value.
                if (!Validate(value))
                {
                    HasError = true;
                    return;
                }
                if (EqualityComparer<T>.Default.Equals(_Value, value))
                {
                    // прежнее значение после отвергнутого снимает ошибку
                    if (_HasError) Validate();
                    return;
                }
                _undo.Push(_Value);
                // A new edit starts a new branch of history, so values that were undone can no
                // longer be redone.
                _redo.Clear();
                SetValue(value);
            }
        }

        /// <summary>
        /// Значение, прочитанное из прибора.
        /// </summary>
        public T PrevValue
        {
            get { return _PrevValue; }
            // Update runs here so HasChanged is recomputed against the current value and both flag
            // events fire.
            set { _PrevValue = value; OnPropertyChanged(() => PrevValue); Update(); }
        }

        public bool HasError
        {
            get { return _HasError; }
            set
            {
                _HasError = value;
                OnPropertyChanged(() => HasError);
                eHAS_Error?.Invoke(this, new ElementEventArgs(value));
            }
        }

        public bool HasChanged
        {
            get { return _HasChanged; }
            set
            {
                _HasChanged = value;
                OnPropertyChanged(() => HasChanged);
                eHAS_Changed?.Invoke(this, new ElementEventArgs(value));
            }
        }

        /// <summary>
        /// The cast throws when the object is not a T; otherwise assignment goes through Value with
        /// its check and history.
        /// </summary>
        public object Value_2 { get => Value; set => Value = (T)value; }
        public object PrevValue_2 { get => PrevValue; set => PrevValue = (T)value; }
        public bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }

        /// <summary>
        /// Верно ли значение.
        /// </summary>
        public abstract bool Validate(T value);

        protected void SetValue(T value)
        {
            _Value = value;
            OnPropertyChanged(() => Value);
            Update();
        }

        private void Update()
        {
            // Both setters fire their events on every call, even when the flag keeps its value.
            HasError = !Validate(_Value);
            HasChanged = !EqualityComparer<T>.Default.Equals(_Value, _PrevValue);
        }

        public void Undo()
        {
            if (!CanUndo) return;
            _redo.Push(_Value);
            // The restored value skips the check in the Value setter, but Update still marks
            // HasError if the bounds have changed since.
            SetValue(_undo.Pop());
        }

        public void Redo()
        {
            if (!CanRedo) return;
            _undo.Push(_Value);
            SetValue(_redo.Pop());
        }

        public void Clear()
        {
            TruncateHistory();
            // After this, Value equals PrevValue, so HasChanged becomes false and there is nothing
            // to undo.
            SetValue(_PrevValue);
        }

        public void TruncateHistory()
        {
            _undo.Clear();
            _redo.Clear();
        }

        /// <summary>
        /// Текущее значение становится прочитанным; признак изменения снимается без событий изменения.
        /// </summary>
        public void Unchanged()
        {
            SetPrevValue1(_Value);
        }

        /// <summary>
        /// Значение, прочитанное из прибора (файла) или заданное схемой: без проверки и без событий, без изменения.
        /// </summary>
        public void SetValue_n(T value)
        {
            // The undo and redo stacks are left as they are, so Undo can still return to a value
            // held before the load.
            _Value = value;
            _HasError = false;
            SetPrevValue1(value);
            OnPropertyChanged(() => Value);
            OnPropertyChanged(() => HasError);
        }

        /// <summary>
        /// Прочитанное значение без событий изменения.
        /// </summary>
        public void SetPrevValue1(T value)
        {
            _PrevValue = value;
            // With Value 5, SetPrevValue1(5) clears HasChanged and SetPrevValue1(7) sets it,
            // neither raising eHAS_Changed.
            _HasChanged = !EqualityComparer<T>.Default.Equals(_Value, value);
            OnPropertyChanged(() => PrevValue);
            OnPropertyChanged(() => HasChanged);
        }

        /// <summary>
        /// Проверка текущего значения (после смены границ).
        /// </summary>
        public bool Validate()
        {
            HasError = !Validate(_Value);
            return !_HasError;
        }

        /// <summary>
        /// Повторно сообщает интерфейсу о значении и признаках.
        /// </summary>
        public void Upload()
        {
            OnPropertyChanged(() => Value);
            OnPropertyChanged(() => PrevValue);
            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }
    }
}
