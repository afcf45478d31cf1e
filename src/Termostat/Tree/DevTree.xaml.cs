using System.Windows.Controls;

namespace Termostat.Tree
{
    /// <summary>
    /// Логика взаимодействия для DevTree.xaml
    /// </summary>
    public partial class DevTree : UserControl
    {
        public DevTree()
        {
            // InitializeComponent loads DevTree.xaml; named elements are null until it runs.
            InitializeComponent();
        }
    }
}
