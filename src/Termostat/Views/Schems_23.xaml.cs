/*
 * Code-behind for a WPF user control that only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace Termostat.Views
{
    /// <summary>
    /// Schems_23
    /// </summary>
    public partial class Schems_23 : UserControl
    {
        public Schems_23()
        {
            InitializeComponent();
        }
    }
}
