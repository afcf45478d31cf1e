using System;

namespace UEventPools
{
    /// <summary>
    /// Аргумент события пула со значением (строка, bool, число, параметры прогресса).
    /// </summary>
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public static bool GetBoolValueFromEventArg(ElementEventArgs eventArgs)
        {
            return eventArgs != null && eventArgs.Value is bool value && value;
        }
    }
}
