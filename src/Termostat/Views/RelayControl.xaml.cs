/*
 * Code-behind for a WPF user control that only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace Termostat.Views
{
    /// <summary>
    /// RelayControl
    /// </summary>
    public partial class RelayControl : UserControl
    {
        public RelayControl()
        {
            InitializeComponent();
        }
    }
}
