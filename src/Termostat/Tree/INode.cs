/*
 * A tree node with a name, numeric ID, previous-node link, settings command and visibility flags.
 */
using System.Windows.Input;

namespace Termostat.Tree
{
    public interface INode
    {
        string Name { get; set; }
        uint ID { get; set; }
        INode Prev { get; set; }
        ICommand GetSettingsCommand { get; set; }
        bool CanHidden { get; set; }
        bool IsVisible { get; set; }
    }
}
