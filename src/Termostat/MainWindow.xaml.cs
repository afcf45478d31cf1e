using System;
using System.ComponentModel;
using System.Windows;
using Termostat.Common.DATA.PCU;
using Termostat.Tree;
using UEventPools;
using AppContext = Termostat.units.AppContext;

namespace Termostat
{
    /// <summary>
    /// Главное окно: меню, дерево устройств, страница выбранного узла, строка состояния.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DevTree.DataContext = new DevTreeModel();
            IEventPool pool = AppContext.Instance.Eventpool;
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), OnStatusBarMsgCame);
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), OnStatusBarArchProgress);
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnNeedVisibleProgress.ToString(), OnNeedVisibleProgress);
        }

        private void OnStatusBarMsgCame(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => StatusText.Text = Convert.ToString(((ElementEventArgs)e).Value)));
        }

        private void OnStatusBarArchProgress(object sender, EventArgs e)
        {
            ArchProgressParam param = (ArchProgressParam)((ElementEventArgs)e).Value;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Progress.Minimum = param.Min;
                Progress.Maximum = param.Max;
                Progress.Visibility = param.NeedVisibleProgress ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        private void OnNeedVisibleProgress(object sender, EventArgs e)
        {
            bool visible = ElementEventArgs.GetBoolValueFromEventArg((ElementEventArgs)e);
            Dispatcher.BeginInvoke(new Action(() => Progress.Visibility = visible ? Visibility.Visible : Visibility.Collapsed));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString());
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
