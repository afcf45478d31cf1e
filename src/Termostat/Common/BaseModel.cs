/*
 * Base for models that raise PropertyChanged and PropertyChanging by passing a lambda such as ()
 * => Days. GetMemberName pulls the member name out of the expression, so the name that is raised
 * follows the property at compile time.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Termostat.Common
{
    /// <summary>
    /// Базовая модель: уведомление об изменении свойств по выражению вида () => Свойство.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Имя свойства или поля из выражения.
        /// </summary>
        protected static string GetMemberName<T>(Expression<Func<T>> selector)
        {
            Expression body = selector.Body;
            // A conversion wrapper, as when a value-type member is boxed, is unwrapped first. Any
            // body that is not a member access makes the cast below throw InvalidCastException.
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> selector)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(GetMemberName(selector)));
        }

        protected void OnPropertyChanging<T>(Expression<Func<T>> selector)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(GetMemberName(selector)));
        }
    }
}
