/*
 * A device node in the tree, adding an integer Value and a hasAccess flag; the constructor starts
 * each device visible, not hideable, childless and with access.
 */
using System.Linq.Expressions;

namespace Termostat.Tree
{
    /// <summary>
    /// Экземпляр типа устройств.
    /// </summary>
    public class Device : TreeNode
    {
        public Device()
        {
            Name = "";
            ID = 0;
            Prev = null;
            Value = 0;
            CanHidden = false;
            IsVisible = true;
            Childrens = null;
            hasAccess = true;
        }
        /// <summary>
        /// Установленное в программе информация, напр. температура
        /// </summary>
        public int Value { get; set; }

        public bool _hasAccess;
        public bool hasAccess
        {
            get { return _hasAccess; }
            set
            {
                _hasAccess = value;
                // Notifies bindings that hasAccess changed, naming the property by lambda rather
                // than by string.
                OnPropertyChanged(() => hasAccess);
            }
        }
    }
}
