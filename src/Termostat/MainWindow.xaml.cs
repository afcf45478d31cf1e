/*
 * Builds the device tree from the current connection type, creates each node's page on its first
 * selection, and shows event-pool messages in the status bar and progress bar. COM-port and file
 * connections are made through the shared Connection object, and the OnConnect event rebuilds the
 * tree and drops every cached page. Page factories and created pages live in two dictionaries
 * keyed by tree node, which BuildTree clears together before it adds new nodes. The event handlers
 * post their UI changes through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Termostat.Common.DATA.PCU;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers.FDEV;
using Termostat.Drivers.FDEV.PCU;
using Termostat.Drivers.MDev;
using Termostat.Interfaces;
using Termostat.Models;
using Termostat.Models.Old;
using Termostat.PCU.Models;
using Termostat.Tree;
using Termostat.TreeBuilder;
using Termostat.Unit.Base;
using Termostat.Unit;
using Termostat.Unit.Old;
using Termostat.Unit._710;
using Termostat.Views;
using Termostat.Views.OldViews;
using Termostat5.PCU.Models;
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
            // The tree control binds to the same model that BuildTree clears and refills, so a
            // rebuild updates the control in place.
            DevTree.DataContext = _tree;
            BuildTree();
            // Selecting a device node passes a node that has no factory, and ShowPage ignores it.
            DevTree.treeView.SelectedItemChanged += (sender, e) => ShowPage(e.NewValue as TreeNode);
            IEventPool pool = AppContext.Instance.Eventpool;
            // Every new connection rebuilds the tree, so the pages and their models are created
            // again for the new drivers.
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnConnect.ToString(), (object sender, EventArgs e) => BuildTree());
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarMsgCame.ToString(), OnStatusBarMsgCame);
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnStatusBarArchProgress.ToString(), OnStatusBarArchProgress);
            pool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnNeedVisibleProgress.ToString(), OnNeedVisibleProgress);
        }

        /// <summary>
        /// Страницы узлов дерева: создаются при первом выборе, с моделью в DataContext.
        /// </summary>
        private readonly Dictionary<TreeNode, Func<FrameworkElement>> _pageFactories = new Dictionary<TreeNode, Func<FrameworkElement>>();
        /// <summary>
        /// Pages already created are reused on later selections, so a page keeps its state until
        /// the next rebuild.
        /// </summary>
        private readonly Dictionary<TreeNode, FrameworkElement> _pages = new Dictionary<TreeNode, FrameworkElement>();
        private readonly DevTreeModel _tree = new DevTreeModel();

        /// <summary>
        /// Узлы того, что подключено (страницы - заново): БУН; ТМ-710 с БУН1 и БУН2 (старая прошивка - без них);
        /// без связи - ТМ-710 (настройки по умолчанию, файлы настроек).
        /// </summary>
        private void BuildTree()
        {
            ConnectionType ct = AppContext.Instance.CT;
            // The shown page is dropped before the caches are cleared, so no page of the old
            // connection stays on screen.
            PageArea.Content = null;
            _pages.Clear();
            _pageFactories.Clear();
            _tree.Clear();
            // A PCU connection, from a device or a file, gets a single PCU node on driver 3 and
            // nothing else.
            if (ct == ConnectionType.DevPCU || ct == ConnectionType.FilePCU)
            {
                _tree.Add(PcuNode("БУН", 3));
                return;
            }
            Device tm710 = Tm710Node(ct);
            // Only the ТМ-710 types whose enum name contains "710", excluding the two old-firmware
            // types, get the PCU children on drivers 1 and 2. Any other type, including the
            // no-connection ones, gets a bare ТМ-710 node.
            if (ct.ToString().Contains("710") && ct != ConnectionType.Dev710Old && ct != ConnectionType.File710Old)
            {
                tm710.Childrens.Add(PcuNode("БУН1", 1));
                tm710.Childrens.Add(PcuNode("БУН2", 2));
            }
            _tree.Add(tm710);
        }

        /// <summary>
        /// Узел БУН (номер драйвера point) с его страницами.
        /// </summary>
        private Device PcuNode(string name, int point)
        {
            // ID carries the driver number, and AddPage copies it to each page node.
            Device device = new Device { Name = name, ID = (uint)point, Childrens = new ObservableCollection<TreeNode>() };
            // The pump and sensor pages share one settings model, created when the first of them
            // is opened. Edits on one page are therefore seen on the other.
            Lazy<SettingsModelPCU> settings = new Lazy<SettingsModelPCU>(() => new SettingsModelPCU(point));
            AddPage(device, "Текущие значения", () => new CurrentDataPCU { DataContext = new CurrentElementsModelPCU(point) });
            AddPage(device, "Часовой архив", () => new HourlyArchivesPCU { DataContext = new HourArchModelPCU(point) });
            AddPage(device, "Архив НС", () => new ArchivesNSPCU { DataContext = new NsArchModelPCU(point) });
            AddPage(device, "Журнал событий", () => new AdminEventLogPCU { DataContext = new AdmJurnalModelPCU(point) });
            // A view and a model are both named DiagnosticsPCU, so each is written with its
            // namespace.
            AddPage(device, "Диагностика", () => new Termostat.Views.DiagnosticsPCU { DataContext = new Termostat5.PCU.Models.DiagnosticsPCU(point) });
            AddPage(device, "Насосы", () => new PumpsControl { DataContext = settings.Value });
            AddPage(device, "Датчики", () => new SensorsControl { DataContext = settings.Value });
            return device;
        }

        /// <summary>
        /// Узел ТМ-710 (драйвер 0) варианта ct: страницы настроек над одной моделью настроек варианта, страницы данных.
        /// </summary>
        private Device Tm710Node(ConnectionType ct)
        {
            Device device = new Device { Name = "ТМ-710", ID = 0, Childrens = new ObservableCollection<TreeNode>() };
            // Old firmware, from a device or a file, gets its own settings model and data pages
            // and no Diagnostics page.
            bool old = ct == ConnectionType.Dev710Old || ct == ConnectionType.File710Old;
            // код узла прибора с ∆Тр и входом 4-20 мА (ТМ-710_23, _24): по нему Shema и Diagnostics_23 выбирают свои поля
            Buider.TREECode = ct is ConnectionType.Dev710_23 or ConnectionType.Dev710_24 or ConnectionType.File710_23
                or ConnectionType.File710_24 or ConnectionType.noConnect_24 ? 46082 : 0;
            // One settings model per rebuild is shared by every settings page of the node, and its
            // concrete type selects the variant.
            AllSettingsBase settings = old ? new AllSettingsOld() : AllSettings710.ForConnection(ct);
            // An AllSettings710_3 model selects three things: the _23 scheme page, the extra Relay
            // page and the _23 diagnostics model.
            bool is23 = settings is AllSettings710_3;
            AddPage(device, "Схема", () => is23 ? new Schems_23 { DataContext = settings } : new Schems { DataContext = settings });
            AddPage(device, "Корректор", () => new Corector { DataContext = settings });
            if (is23)
                AddPage(device, "Реле", () => new RelayControl { DataContext = settings });
            AddPage(device, "Экономия", () => new EconomyControl { DataContext = settings });
            if (old)
            {
                AddPage(device, "Текущие значения", () => new CurrentDataOld { DataContext = new CurrentElementsModelOld() });
                AddPage(device, "Часовой архив", () => new HourlyArchivesOld { DataContext = new HourArchModelOld() });
                AddPage(device, "Архив НС", () => new ArchivesNSOld { DataContext = new NsArchModel() });
            }
            else
            {
                AddPage(device, "Текущие значения", () => new CurrentData { DataContext = new CurrentElementsBaseModel() });
                AddPage(device, "Часовой архив", () => new HourlyArchives { DataContext = new HourArchModel() });
                AddPage(device, "Архив НС", () => new ArchivesNS { DataContext = new NsArchBaseModel() });
            }
            AddPage(device, "Журнал событий", () => new AdminEventLogOld { DataContext = new AdmJurnalModel() });
            if (!old)
                AddPage(device, "Диагностика", () => new Diagnostics710 { DataContext = is23 ? new Diagnostics_23() : new Diagnostics() });
            return device;
        }

        /// <summary>
        /// Page nodes take the device's ID and a Prev link to the device. The factory is only
        /// stored here and runs later, in ShowPage.
        /// </summary>
        private void AddPage(Device device, string name, Func<FrameworkElement> create)
        {
            TreeNode node = new TreeNode { Name = name, ID = device.ID, Prev = device };
            device.Childrens.Add(node);
            _pageFactories.Add(node, create);
        }

        private void ShowPage(TreeNode node)
        {
            // A null selection or a device node leaves the current page on screen.
            if (node == null || !_pageFactories.ContainsKey(node)) return;
            if (!_pages.TryGetValue(node, out FrameworkElement page))
                _pages.Add(node, page = _pageFactories[node]());
            PageArea.Content = page;
        }

        private void OnStatusBarMsgCame(object sender, EventArgs e)
        {
            // The event value becomes text on the UI thread, and a null value shows as an empty
            // string.
            Dispatcher.BeginInvoke(new Action(() => StatusText.Text = Convert.ToString(((ElementEventArgs)e).Value)));
        }

        private void OnStatusBarArchProgress(object sender, EventArgs e)
        {
            // The busy driver is found before dispatching, and its Current property is bound to
            // the bar. Progress then moves without further events, and with no busy driver the
            // previous binding stays.
            ArchProgressParam param = (ArchProgressParam)((ElementEventArgs)e).Value;
            BaseDriver busy = Connection.DevDrivers.OfType<BaseDriver>().FirstOrDefault(d => d.WorkProc.IsBusy);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (busy != null) Progress.SetBinding(RangeBase.ValueProperty, new Binding("Current") { Source = busy });
                // Min and Max from the event set the scale against which the bound Current value
                // is drawn.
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
            // OnExit lets the page models stop their polling; CurrentElementsBaseModel subscribes
            // to it for that.
            AppContext.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString());
        }

        private static Connection Connection
        {
            // The object is looked up in the global property store on each access, so it always
            // follows whatever is stored under "iConnection".
            get { return (Connection)AppContext.Instance.GlobalProperty.GetValuebykey("iConnection"); }
        }

        private void ConnectCom_Click(object sender, RoutedEventArgs e)
        {
            MDev dev = new MDev(AppContext.Instance.iuniversalSettings);
            // Cancelling the port window ends the connect attempt with no change.
            if (!dev.SetConectSettings()) return;
            // A probe protocol on the chosen port is checked for an error and disposed by the
            // using block before Connect is called. An error is reported and stops the connect.
            using (MDevProtocolPCU probe = new MDevProtocolPCU(dev))
            {
                if (probe.HasError)
                {
                    AppContext.Instance.ErrorReportMSG(probe.ErrorModBusStatus, "Подключение к прибору", MsgType.Error);
                    return;
                }
            }
            Connection.Connect(dev.CT, dev);
        }

        private void ConnectFile_Click(object sender, RoutedEventArgs e)
        {
            FDevBase dev = new FileDev(AppContext.Instance.iuniversalSettings);
            if (!dev.SetConectSettings()) return;
            // An existing file has its connection type read through FileType. A name with no file
            // yet is treated as a PCU file.
            dev.CT = File.Exists(dev.Filename) ? FileWorkProtocolPCU.FileType(dev.Filename) : ConnectionType.FilePCU;
            // Working copies are made only after a successful connect, and empty driver slots are
            // skipped.
            if (!Connection.Connect(dev.CT, dev)) return;
            // страницы работают с рабочими файлами: копия настроек и архивов файла
            foreach (IDriver driver in Connection.DevDrivers.Where(d => d != null))
                driver.CopyTo();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Окно обмена драйвера ТМ-710 с прибором.
        /// </summary>
        private void DebugWindow_Click(object sender, RoutedEventArgs e)
        {
            new Termostat.Win.DebugWindow { Owner = this }.Show();
        }
    }
}
