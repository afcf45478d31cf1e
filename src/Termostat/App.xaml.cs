/*
 * Loads config.xml from the application base directory into the shared AppContext before creating
 * anything that reads those settings, such as the error reporter. It then turns unhandled
 * UI-thread exceptions into messages, creates four device drivers, publishes them through
 * GlobalProperty and shows the main window. The path kept in _configFile is used again on exit to
 * save the settings back to the same file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Termostat.Common.Interfaces;
using Termostat.Drivers;
using Termostat.Drivers.PCU.Drivers;
using Termostat.Interfaces;
using Termostat.units;
using Unversal.SectionSettings;
using Unversal.SectionSettings.XmlWork;
using AppContext = Termostat.units.AppContext;

namespace Termostat
{
    /// <summary>
    /// Запуск программы: настройки config.xml, контекст, драйверы, главное окно.
    /// </summary>
    public partial class App : Application
    {
        private string _configFile;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppContext ctx = AppContext.Instance;
            _configFile = Path.Combine(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")), "config.xml");
            // When the file is missing, XmlReader.save is called first so that the XmlLoad below
            // has a file to read.
            if (!File.Exists(_configFile))
                new XmlReader().save();
            XmlLoad load = new XmlLoad(_configFile);
            load.LoadAll();
            ctx.iuniversalSettings = load.Result;
            ctx._ErrorReporter = new ErrorReport(ctx.iuniversalSettings);
            ctx._sysMsg = new SysMsg();
            DispatcherUnhandledException += (sender, args) =>
            {
                ctx.ErrorReportMSG(args.Exception.Message, "Ошибка", MsgType.Error);
                // Marking the exception handled keeps the application running after the message is
                // shown, instead of terminating it.
                args.Handled = true;
            };

            // A synchronous Invoke of an empty action at Background priority returns only after
            // the dispatcher has processed pending work of higher priority, so calling
            // DoEventsHandler lets queued UI work run.
            BaseDriver.DoEventsHandler = () => Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

            // [0] ТМ-710, [1]/[2] БУН1/БУН2 за ТМ-710, [3] автономный БУН
            IDriver[] drivers = new IDriver[4];
            drivers[0] = new Termostat.Drivers._710.Driver(true);
            drivers[1] = new DriverPCU(0, true, ConnectionType.noConnect_24);
            drivers[2] = new DriverPCU(1, true, ConnectionType.noConnect_24);
            drivers[3] = new DriverPCU(true);
            ctx.GlobalProperty.SetValuebykey("iConnection", new Connection { DevDrivers = drivers, TypeOfConnetion = ctx.CT });
            // wDriver refers to the same object as drivers[0], not a copy.
            ctx.GlobalProperty.SetValuebykey("wDriver", drivers[0]);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The cast requires the loaded settings object to be a UniversalSettings.
            new XmlSave(_configFile) { Result = (UniversalSettings)AppContext.Instance.iuniversalSettings }.Save();
            base.OnExit(e);
        }
    }
}
