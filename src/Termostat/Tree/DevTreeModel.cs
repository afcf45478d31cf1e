using System.Collections.ObjectModel;

namespace Termostat.Tree
{
    /// <summary>
    /// Дерево устройств: корневые узлы (источник DevTree).
    /// </summary>
    public class DevTreeModel : ObservableCollection<TreeNode>
    {
    }
}
