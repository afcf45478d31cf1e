using System.Windows.Controls;

namespace Termostat.Tree
{
    /// <summary>
    /// Дерево устройств.
    /// </summary>
    public class ExtendedTreeView : TreeView
    {
    }
}
