/*
 * A bindable node of the device tree: setting Name, IsVisible or Childrens raises a property
 * change notification, while ID, Prev, the settings command and CanHidden are plain properties.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Termostat.Common;

namespace Termostat.Tree
{
    /// <summary>
    /// Узел дерева устройств.
    /// </summary>
    public class TreeNode : BaseModel, INode
    {
        private string _Name;
        private bool _IsVisible = true;
        private ObservableCollection<TreeNode> _Childrens;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; OnPropertyChanged(() => Name); }
        }

        public uint ID { get; set; }
        public INode Prev { get; set; }
        public ICommand GetSettingsCommand { get; set; }
        public bool CanHidden { get; set; }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { _IsVisible = value; OnPropertyChanged(() => IsVisible); }
        }

        public ObservableCollection<TreeNode> Childrens
        {
            get { return _Childrens; }
            // Replacing the collection notifies bindings; adding or removing items is reported by
            // the ObservableCollection itself.
            set { _Childrens = value; OnPropertyChanged(() => Childrens); }
        }
    }
}
