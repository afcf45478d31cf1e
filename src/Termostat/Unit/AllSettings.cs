/*
 * Keeps the editable controller settings in three groups (Base, ShSettings, economy) and moves
 * them to and from the flat AllSettingsL record that the driver works with. toLigth flattens the
 * groups into a new record. FromLigth, FromLigthToPrev and FromLigth_2 copy a record back, into
 * current values, into previous values, or into freshly reset values. SaveAS, CreateNew and Print
 * are the user actions: SaveAS rebuilds the driver buffer with toLigth and writes a file,
 * CreateNew asks the driver for defaults, and Print turns the groups into six DataSets for a
 * report form. OnCreate must run first, because it creates the groups and wires their error and
 * schema-change events; after that, changing the selected schema resets the valve timing fields
 * through SelectedId_eHAS_Changed.
 */
using Termostat.ContentClasess;
using Termostat.Drivers;
using IxneTra.GUI.Forms; 
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Termostat.Common.DATA;
using Termostat.Unit.Base;
using Termostat.units;
using Unversal.Interfaces;
using Termostat.Common.Interfaces;  
using System.ComponentModel;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Unit
{
    /// <summary>
    /// economy, wDriver, needupdate, isnblock, wassave, _BWorker, PR and the worker and error
    /// handlers used here are not declared in this class, so they come from AllSettingsBase.
    /// </summary>
    public class AllSettings : AllSettingsBase
    {
        /// <summary>
        /// Backing field of Base; it stays null until OnCreate assigns it.
        /// </summary>
        protected BasisSettigs _Base;
        /// <summary>
        /// Backing field of ShSettings; it stays null until OnCreate assigns it.
        /// </summary>
        protected Settings _ShSettings;

        /// <summary>
        /// Does no setup. The groups and handlers are created in OnCreate, so Base, ShSettings and
        /// economy are null until that has run.
        /// </summary>
        public AllSettings()
        {
             
        }

        protected override void OnCreate()
        {
            // The three groups must exist before the handler subscriptions further down, because
            // each of those subscriptions dereferences a group.
            Base = new BasisSettigs();
            ShSettings = new Settings();
            economy = new Economy(); 
            NeedWait = false;
            WaitText = true;

            var ctx = Singleton<AppContext>.Instance;
            // Hooks OnExit to the application-wide event pool. The event is keyed by the enum
            // member's name string, so renaming that member changes the key.
            ctx.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);  


            // A single worker that can be cancelled, with its DoWork and completion handlers
            // attached once here. Running it again before it completes is a matter for the
            // inherited code that starts it.
            _BWorker = new BackgroundWorker();
            _BWorker.WorkerSupportsCancellation = true;
            _BWorker.DoWork += _BWorker_DoWork;
            _BWorker.RunWorkerCompleted += _BWorker_RunWorkerCompleted;

            PeriodValue = 1; 
            // WaitText was set to true a few lines above, so the value left after OnCreate is
            // false.
            WaitText = false;

            // Starting state: nothing saved and isnblock true. SaveAS and CreateNew set isnblock
            // to false after Start() succeeds.
            wassave = false;
            isnblock = true;
            // Error events from Base, ShSettings and economy all go to one shared handler,
            // Base_eHAS_Error.
            Base.eHAS_Error += new BasisSettigsB.ContentErrorHandler(Base_eHAS_Error);
            ShSettings.eHAS_Error += new SettingsB.ContentErrorHandler(Base_eHAS_Error);
            // A change of the selected schema id triggers the timing preset logic in
            // SelectedId_eHAS_Changed. FromLigthToPrev and FromLigth_2 detach this handler for a
            // while and then attach it again.
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            economy.eHAS_Error += new Economy.ContentErrorHandler(Base_eHAS_Error);
        }

        protected override bool HasvalError()
        {
            // Uses the non-short-circuit | so all three HasError properties are read. The result
            // is true if any one group reports an error.
            return Base.HasError | ShSettings.HasError | economy.HasError;
        }

        public override void SaveAS(int num)
        { 
            // Works through the driver at index 0 and keeps it in wDriver, which CreateFile uses
            // later.
            wDriver = getDriver(0);
            // Every '#' in the filenamex template becomes the number. With a template such as
            // "cfg#.bin" and num 3, the name is "cfg3.bin".
            var filename = filenamex.Replace("#", num.ToString());

            // The user chooses only a folder, not a file name. The dialog opens at the user's
            // Documents folder.
            FolderBrowserDialog saveDlg = new FolderBrowserDialog(); 

            saveDlg.Description = "Сохранение файла";
            saveDlg.SelectedPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // Cancelling the dialog leaves the settings, the driver and any existing file
            // untouched.
            if (saveDlg.ShowDialog() != DialogResult.OK)
            {
                 return;
            }

            var  fn = Path.Combine(saveDlg.SelectedPath, filename);
            // If a file with that name already exists, the user is asked before overwriting it.
            // Answering no ends the method before anything is deleted.
            if(File.Exists(fn))
            {
                if (!Singleton<AppContext>.Instance.ErrorReportMSG("Файл с именем " + filename + " существует в указанном каталоге.\nПерезаписать файл?", "Файл настроек", MsgType.ASK))
                {
                    return;
                }
            }
            // Start() is checked before the delete. If it fails, the existing file stays where it
            // is.
            if (!Start()) return;
            File.Delete(fn);

            // The driver gets the full target path before CreateFile is called at the end.
            wDriver.WorkFileName = fn;
            Command = 5; 
            isnblock = false;
            // Copies the current buffer's Factory bytes into an 88-byte array before the buffer is
            // replaced, so toLigth can put them into the new record. CopyTo throws if the source
            // holds more than 88 bytes.
            var factory = new byte[88];
            ((DriverBase710)wDriver).DevSettingsBuffer.Factory.CopyTo(factory, 0);
            // Keeps a copy of the old buffer, but only when a device connection exists. Offline,
            // read stays a fresh, unfilled record.
            AllSettingsL read = new AllSettingsL();
            if (wDriver.InOutProtocol.Device.CT != ConnectionType.noConnect)
            {
                read.Copy(((DriverBase710)wDriver).DevSettingsBuffer);
            }
            ((DriverBase710)wDriver).DevSettingsBuffer = toLigth(factory);
            // toLigth does not fill the four Prev_ connection fields. When connected, they are
            // carried over from the old buffer into the new one, so the file keeps the values the
            // device reported.
            if (wDriver.InOutProtocol.Device.CT != ConnectionType.noConnect)
            {
                ((DriverBase710)wDriver).DevSettingsBuffer.Prev_Adress = read.Prev_Adress;
                ((DriverBase710)wDriver).DevSettingsBuffer.Prev_speed = read.Prev_speed;
                ((DriverBase710)wDriver).DevSettingsBuffer.Prev_dop_adr = read.Prev_dop_adr;
                ((DriverBase710)wDriver).DevSettingsBuffer.Prev_type_rs485 = read.Prev_type_rs485;
            }
            
            // The new buffer is complete only at this point, so the file is written last.
            wDriver.CreateFile();
        }

        public override void CreateNew()
        { 
            // The user must confirm before defaults replace the current edits. Answering no
            // returns before Start().
            if (!Singleton<AppContext>.Instance.ErrorReportMSG("Нажата кнопка установки стандартных настроек(новый документ).\nВсе не сохраненные изменения будут потеряны\n\nПродолжить?", "", MsgType.Question))
            {
                return;
            }
            if (!Start()) return;

            // needupdate is forced to true so that the next SelectedId change applies the timing
            // presets, even if the schema number itself does not change.
            isnblock = false;
            needupdate = true;
            // Announces the loading through the event pool with the argument true before the
            // driver loads its defaults.
            Singleton<AppContext>.Instance.Eventpool.FireEvent(EventPoolEnum.EventPoolAllowedEvents.onSettingsLoading.ToString(), new UEventPools.ElementEventArgs(true));  
            wassave = false;  

            wDriver = getDriver(0);
            // The defaults come from the driver at index 0, which is also kept in wDriver.
            wDriver.LoadDefaultSettings();
        }

        public BasisSettigs Base
        {
            get { return _Base; }
            // Replacing the whole group raises PropertyChanged for Base. Changes to fields inside
            // the group do not go through this setter.
            set
            {
                _Base = value;
                OnPropertyChanged(() => Base);
            }
        }

        public override void Print()
        {
            // Everything in the try block, including reading the schema file and building the six
            // datasets, falls to the single catch below.
            try
            {
                IxneTra.GUI.UserControls.Element.Report_info reportInfo = new IxneTra.GUI.UserControls.Element.Report_info();
                reportInfo.ReportParams = new Unversal.SectionSettings.UniversalSettings();
                // The report parameters carry the serial number under the section "Settings" and
                // the key "Sernum".
                reportInfo.ReportParams.Setbykey("Settings", "Sernum", this.Base.SerNum.Value);
                string rep = "ReportSettings.rdlc";
                // The report definition is looked up in the Reports subfolder of the application
                // base directory.
                string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) +
                                                 @"\Reports\");
                reportInfo.filename1 = reportPath + rep;


                // The report form is kept in the inherited PR field so PR_FormClosed can reach it.
                PR = new PasportReport(reportInfo);  

                // Six datasets are built. Their order must match the names added below, because
                // PR.Ds and PR.Names are two parallel lists.
                List<DataSet> datasets = new List<DataSet>();
                datasets.Add(CreateBaseDS());
                datasets.Add(CreateShemaDS());
                datasets.Add(ValveControlDS());
                datasets.Add(ValveServiceDS());
                datasets.Add(GraphDS());
                datasets.Add(EconomyDS());

                PR.Ds = datasets;
                List<string> names = new List<string>();

                names.Add("Base");
                names.Add("Shema");
                names.Add("ValveControl");
                names.Add("ValveService");
                names.Add("Graph");
                names.Add("Economy");
                PR.Names = names;
                PR.Load("Settings", true);
                PR.Show();
                // The close handler is attached after Show(), and it is attached again on every
                // call to Print.
                PR.FormClosed += PR_FormClosed;
            }
            catch (Exception ex)
            {
                // Any failure is only shown to the user with the exception message. The caller is
                // not told that printing failed.
                Singleton<AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + ex.Message, "Печать Архивов", MsgType.Error);
            }
        }

        protected override DataSet EconomyDS()
        {
            // Like the other *DS builders, this one loads the DataSet1.xsd schema and then clears
            // its tables, so the returned set holds only the single typed table built here. A
            // missing schema file throws, and Print catches it.
            var ds = new DataSet();
            ds.DataSetName = "DataSet1";
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) +
                                          @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();
             
            var tp = new Termostat._710.Reports.DataSet1.EconomyDataTable();
            // The last argument is a sequence number: mode 1 is 0 and mode 2 is 1.
            tp.AddEconomyRow("Режим1", economy.Emodes1.getString(), 0);
            tp.AddEconomyRow("Режим2", economy.Emodes2.getString(), 1);
            // The 16 ranges of mode 3 get numbers 2 to 17. For i = 15 the number is 2 + 15 = 17,
            // so mode 4 follows at 18 without a gap.
            for (int i = 0; i < 16; i++)
            {
                tp.AddEconomyRow("Режим3", economy.Emodes3.Ranges[i].getString(), 2+i);            
            }
            tp.AddEconomyRow("Режим4", economy.Emodes4.getString(), 18);
            
            ds.Tables.Add(tp);
            return ds;
        }

        protected override DataSet GraphDS()
        {
            var ds = new DataSet() { DataSetName = "DataSet1" };
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();
            var tp = new Termostat._710.Reports.DataSet1.GraphDataTable();
            // Builds one row. The temperature points use indices 0 to 5 of Temteraturel, while
            // Values1 and Values2 use indices 1 to 6, so index 0 of those two lists is never
            // printed.
            tp.AddGraphRow((int)ShSettings.Graph.Basis.Tmin.Value, (int)ShSettings.Graph.Basis.Tn.Value, (int)ShSettings.Graph.Basis.T11.Value, (int)ShSettings.Graph.Basis.T21.Value, (int)ShSettings.Graph.Temteraturel[0].Value, (int)ShSettings.Graph.Temteraturel[1].Value, (int)ShSettings.Graph.Temteraturel[2].Value, (int)ShSettings.Graph.Temteraturel[3].Value, (int)ShSettings.Graph.Temteraturel[4].Value, (int)ShSettings.Graph.Temteraturel[5].Value, (int)ShSettings.Graph.Values1[1].Value, (int)ShSettings.Graph.Values1[2].Value, (int)ShSettings.Graph.Values1[3].Value, (int)ShSettings.Graph.Values1[4].Value, (int)ShSettings.Graph.Values1[5].Value, (int)ShSettings.Graph.Values1[6].Value, (int)ShSettings.Graph.Values2[1].Value, (int)ShSettings.Graph.Values2[2].Value, (int)ShSettings.Graph.Values2[3].Value, (int)ShSettings.Graph.Values2[4].Value, (int)ShSettings.Graph.Values2[5].Value, (int)ShSettings.Graph.Values2[6].Value);
            ds.Tables.Add(tp);
            return ds;
        }

        protected override DataSet ValveServiceDS()
        {
            var ds = new DataSet() { DataSetName = "DataSet1" };
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();

            var tp = new Termostat._710.Reports.DataSet1.ValveServiceDataTable();
            // Builds one row of the valve service fields. KvMax, KvMin and KvAv are cast to int,
            // which drops their fractional part.
            tp.AddValveServiceRow(Base.type_Siz.Value, Base.Kv_Siz.Value, Base.time_Calib.Value, Base.type_Kv.Value, (int)Base.KvMax.Value, (int)Base.KvMin.Value, (int)Base.KvAv.Value);
            ds.Tables.Add(tp);
            return ds;
        }

        protected override DataSet ValveControlDS()
        {
            var ds = new DataSet() { DataSetName = "DataSet1" };
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();

            var tp = new Termostat._710.Reports.DataSet1.ValveControlDataTable();
            // Builds one row of valve control timing. Tnch and Trr are cast to int, so a Tnch of
            // 0.1 prints as 0.
            tp.AddValveControlRow(Base.Tmax_hod.Value, Base.time_regul.Value, Base.time_long.Value, Base.time_short.Value, (int)Base.Tnch.Value, (int)Base.Trr.Value);
            ds.Tables.Add(tp);
            return ds;
        }

        protected override DataSet CreateShemaDS()
        {
            var ds = new DataSet() { DataSetName = "DataSet1" };
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();
             
            var tp = new Termostat._710.Reports.DataSet1.ShemaDataTable();
            // Adds one row for each of the four inputs d1 to d4, each with its ordinal 1 to 4. The
            // schema-wide values (Ch, Cr, PID factors, TC, dTnv, dTpm and their Has flags) are
            // repeated in every row.
            tp.AddShemaRow(ShSettings.SelectedId.Value, ShSettings.SelectShema.d1.IsEnabled.Value, (int)ShSettings.SelectShema.d1.Min.Value, (int)ShSettings.SelectShema.d1.Max.Value, ShSettings.SelectShema.d1.Header, 1, Base.type_TC.Value, (int)ShSettings.SelectShema.Ch.Value, (int)ShSettings.SelectShema.Cr.Value, ShSettings.SelectShema.PIDcint.Value, ShSettings.SelectShema.PIDcdif.Value, (int)ShSettings.SelectShema.TC.Value, ShSettings.SelectShema.HasCh, ShSettings.SelectShema.HasCr, ShSettings.SelectShema.dTnv.Value, ShSettings.SelectShema.dTpm.Value, ShSettings.SelectShema.HasdTnv, ShSettings.SelectShema.HasdTpm);
          tp.AddShemaRow(ShSettings.SelectedId.Value, ShSettings.SelectShema.d2.IsEnabled.Value, (int)ShSettings.SelectShema.d2.Min.Value, (int)ShSettings.SelectShema.d2.Max.Value, ShSettings.SelectShema.d2.Header, 2, Base.type_TC.Value, (int)ShSettings.SelectShema.Ch.Value, (int)ShSettings.SelectShema.Cr.Value, ShSettings.SelectShema.PIDcint.Value, ShSettings.SelectShema.PIDcdif.Value, (int)ShSettings.SelectShema.TC.Value, ShSettings.SelectShema.HasCh, ShSettings.SelectShema.HasCr, ShSettings.SelectShema.dTnv.Value, ShSettings.SelectShema.dTpm.Value, ShSettings.SelectShema.HasdTnv, ShSettings.SelectShema.HasdTpm);
            tp.AddShemaRow(ShSettings.SelectedId.Value, ShSettings.SelectShema.d3.IsEnabled.Value, (int)ShSettings.SelectShema.d3.Min.Value, (int)ShSettings.SelectShema.d3.Max.Value, ShSettings.SelectShema.d3.Header, 3, Base.type_TC.Value, (int)ShSettings.SelectShema.Ch.Value, (int)ShSettings.SelectShema.Cr.Value, ShSettings.SelectShema.PIDcint.Value, ShSettings.SelectShema.PIDcdif.Value, (int)ShSettings.SelectShema.TC.Value, ShSettings.SelectShema.HasCh, ShSettings.SelectShema.HasCr, ShSettings.SelectShema.dTnv.Value, ShSettings.SelectShema.dTpm.Value, ShSettings.SelectShema.HasdTnv, ShSettings.SelectShema.HasdTpm);
            tp.AddShemaRow(ShSettings.SelectedId.Value, ShSettings.SelectShema.d4.IsEnabled.Value, (int)ShSettings.SelectShema.d4.Min.Value, (int)ShSettings.SelectShema.d4.Max.Value, ShSettings.SelectShema.d4.Header, 4, Base.type_TC.Value, (int)ShSettings.SelectShema.Ch.Value, (int)ShSettings.SelectShema.Cr.Value, ShSettings.SelectShema.PIDcint.Value, ShSettings.SelectShema.PIDcdif.Value, (int)ShSettings.SelectShema.TC.Value, ShSettings.SelectShema.HasCh, ShSettings.SelectShema.HasCr, ShSettings.SelectShema.dTnv.Value, ShSettings.SelectShema.dTpm.Value, ShSettings.SelectShema.HasdTnv, ShSettings.SelectShema.HasdTpm);
            ds.Tables.Add(tp);
            return ds;
        }

        protected override DataSet CreateBaseDS()
        {
            var ds = new DataSet() { DataSetName = "DataSet1" };
            var reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + @"\Reports\");
            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            ds.Tables.Clear();
            var tp = new Termostat._710.Reports.DataSet1.BaseDataTable();
            // Builds a single row of the connection and addressing settings together with
            // mask_ns_out1.
            tp.AddBaseRow(Base.Address.Value, Base.BaudRate.Value, Base.Address2.Value, Base.RS485maste.Value, Base.TimeBreake.Value, Base.mask_ns_out1); 
            ds.Tables.Add(tp);
            return ds;
        }

        public Settings ShSettings
        {
            get { return _ShSettings; }
            // Like Base, only replacing the whole group raises PropertyChanged.
            set
            {
                _ShSettings = value;
                OnPropertyChanged(() => ShSettings);
            }
        }
         
        /// <summary>
        /// метод устанавливает флаги
        /// </summary>
        /// <param name="allSettingsL"></param>
        private void SetFlags(ref AllSettingsL allSettingsL)
        {
            // Fills the ten HasChanged slots, each from one group's own change test. Slot 0 covers
            // connection-only changes and slot 9 the serial number.
            allSettingsL.HasChanged[0] = Base.HasChangedOnlyConnect(); 
            allSettingsL.HasChanged[1] = Base.HasConfChanged(); 
            allSettingsL.HasChanged[2] = ShSettings.HasCfg1Changed(); 
            allSettingsL.HasChanged[3] = ShSettings.HasCfg2Changed();
            allSettingsL.HasChanged[4] = Base.HasCfg2_1Changed();
             
            allSettingsL.HasChanged[5] = economy.HasE124Changed(); 
            // Slots 6 and 7 both take the same Emodes3.HasChanged value.
            allSettingsL.HasChanged[6] = economy.Emodes3.HasChanged; 
            allSettingsL.HasChanged[7] = economy.Emodes3.HasChanged; 
            allSettingsL.HasChanged[8] =  Base.HasCfg3Changed();

            allSettingsL.HasChanged[9] = Base.SerNum.HasChanged;
        } 

        public override AllSettingsBaseL toLigth(byte[] factory)     
        {
            // Always builds a new record, so the record passed in from the driver is not modified
            // here.
            var allSettingsL = new AllSettingsL();
            // The factory bytes go in unchanged. The record's Factory array must already exist and
            // be at least as long as factory, or CopyTo throws.
            factory.CopyTo(allSettingsL.Factory, 0);
            // The change flags are read from the groups' current state, so this call has to come
            // before anything that clears those flags.
            SetFlags(ref allSettingsL);
            allSettingsL.sn = Base.SerNum.Value;
            allSettingsL.mask_ns_out = Base.mask_ns_out1i;
            //базовые настройки 
            allSettingsL.Adress = (uint)Base.Address.Value;
            allSettingsL.speed = (uint)Base.BaudRate.Value;
            allSettingsL.btype_rs485 = Base.RS485maste.Value;
            allSettingsL.btime_shift = Base.TimeBreake.Value;
            allSettingsL.dop_adr = (uint)Base.Address2.Value;
            allSettingsL.time_regul = (uint)Base.time_regul.Value;
            allSettingsL.time_long = (uint)Base.time_long.Value;
            allSettingsL.time_short = (uint)Base.time_short.Value;
            allSettingsL.Tnch = Base.Tnch.Value;
            allSettingsL.Trr = Base.Trr.Value;
            allSettingsL.btype_Siz = Base.type_Siz.Value;
            allSettingsL.bKv_Siz = Base.Kv_Siz.Value;
            allSettingsL.time_Calib = (uint)Base.time_Calib.Value;
            allSettingsL.Tmax_hod = (uint)Base.Tmax_hod.Value;
            allSettingsL.btype_Kv = Base.type_Kv.Value;
            allSettingsL.KvAv = Base.KvAv.Value;
            allSettingsL.KvMax = Base.KvMax.Value;
            allSettingsL.KvMin = Base.KvMin.Value;
            //Контроллер на связи. Нужно для обеспечения блокировок
            allSettingsL.strCRC = Base.CRC;
            allSettingsL.CurrentDtime = Base.CurrentDtime;
            allSettingsL.type_TC = (uint)Base.type_TC.Value;

            //одна схема
            allSettingsL.SR = (uint)ShSettings.SelectedId.Value;
            // The input arrays are created at a fixed length of 4, which matches the four IKs of
            // the selected schema that are read below.
            allSettingsL.Tmax = new float[4];
            allSettingsL.Tmin = new float[4];
            allSettingsL.sensT = new uint[4];
            for (int i = 0; i < 4; i++)
            {
                allSettingsL.Tmax[i] = ShSettings.SelectShema.IKs[i].Max.Value;
                allSettingsL.Tmin[i] = ShSettings.SelectShema.IKs[i].Min.Value;
                // An enabled input is stored as 1 and a disabled one as 0.
                allSettingsL.sensT[i] = ShSettings.SelectShema.IKs[i].IsEnabled.Value == true ? 1 : 0u;
            }
            allSettingsL.Vl_o = ShSettings.SelectShema.Ch.Value;
            allSettingsL.Vl_p = ShSettings.SelectShema.Cr.Value;
            allSettingsL.Tzad = ShSettings.SelectShema.TC.Value;
            allSettingsL.Kdif = ShSettings.SelectShema.PIDcdif.Value;
            allSettingsL.Kint = ShSettings.SelectShema.PIDcint.Value; 
            // настройки отопительного графика
            allSettingsL.Tnmin = ShSettings.Graph.Basis.Tmin.Value;
            allSettingsL.Tpmax = ShSettings.Graph.Basis.T11.Value;
            allSettingsL.Tomax = ShSettings.Graph.Basis.T21.Value;
            allSettingsL.Tpb = ShSettings.Graph.Basis.Tn.Value;
            // Six graph points. Values1 and Values2 entries 1 to 6 go to record positions 0 to 5.
            allSettingsL.Tpod = new float[6];
            allSettingsL.Tnar = new float[6];
            allSettingsL.Tobr = new float[6];
            for (int i = 0; i < 6; i++)
            {
                allSettingsL.Tpod[i] = ShSettings.Graph.Values1[i + 1].Value;
                allSettingsL.Tobr[i] = ShSettings.Graph.Values2[i + 1].Value;
                allSettingsL.Tnar[i] = ShSettings.Graph.temperature[i];
            }
            // Both ends of Tnar are overwritten after the loop: point 0 becomes Tnmin and point 5
            // becomes Tpb. For these two, the values copied from temperature[0] and temperature[5]
            // are not kept.
            allSettingsL.Tnar[0] = allSettingsL.Tnmin;
            allSettingsL.Tnar[5] = allSettingsL.Tpb;
            //настройки энегосбережения
            allSettingsL.Teco1 = economy.Emodes1.Teko.Value;
            allSettingsL.Pr1 = (uint)economy.Emodes1.Heating.Value;
            allSettingsL.type_Eco1 = (uint)economy.Emodes1.type_Eco.Value;
            // Start and Stop are copied for modes 1 and 4 only. Mode 2 contributes just Teco2, Pr2
            // and type_Eco2.
            allSettingsL.start_Eco1 = economy.Emodes1.Start;
            allSettingsL.stop_Eco1 = economy.Emodes1.Stop;
            allSettingsL.Teco2 = economy.Emodes2.Teko.Value;
            allSettingsL.Pr2 = (uint)economy.Emodes2.Heating.Value;
            allSettingsL.type_Eco2 =(uint)economy.Emodes2.type_Eco.Value;
            // Mode 3 is stored as 16 parallel arrays, one slot per range.
            allSettingsL.start_Eco3 = new uint[16];
            allSettingsL.stop_Eco3 = new uint[16];
            allSettingsL.Teco3 = new float[16];
            allSettingsL.Pr3 = new uint[16];
            for (int i = 0; i < 16; i++)
            {
                allSettingsL.start_Eco3[i] = economy.Emodes3.Ranges[i].TBegin;
                allSettingsL.stop_Eco3[i] = economy.Emodes3.Ranges[i].TEnd;
                allSettingsL.Teco3[i] = economy.Emodes3.Ranges[i].Teco.Value;
                allSettingsL.Pr3[i] =(uint) economy.Emodes3.Ranges[i].H.Value;
            }
            allSettingsL.Teco4 = economy.Emodes4.Teko.Value;
            allSettingsL.Pr4 = (uint)economy.Emodes4.Heating.Value;
            allSettingsL.type_Eco4 = (uint)economy.Emodes4.type_Eco.Value;
            allSettingsL.start_Eco4 = economy.Emodes4.Start;
            allSettingsL.stop_Eco4 = economy.Emodes4.Stop;
            return allSettingsL;
        }
        //---------------------------------------------------------------------
        public void FromLigth(Common.DATA.AllSettingsL allSettingsL)
        { 
            // Copies the record back into the groups through the Value properties. The change and
            // error flags are not cleared afterwards, unlike in FromLigth_2.
            Base.SerNum.Value = allSettingsL.sn;
            Base.mask_ns_out1i = allSettingsL.mask_ns_out;
            //базовые настройки 
            Base.Address.Value = (int)allSettingsL.Adress;
            Base.BaudRate.Value = (int)allSettingsL.speed;
            Base.RS485maste.Value = allSettingsL.btype_rs485;
            Base.TimeBreake.Value = allSettingsL.btime_shift;
            Base.time_regul.Value = (int)allSettingsL.time_regul;
            Base.time_long.Value = (int)allSettingsL.time_long;
            Base.time_short.Value = (int)allSettingsL.time_short;
            Base.Tnch.Value = allSettingsL.Tnch;
            Base.Trr.Value = allSettingsL.Trr;
            Base.type_Siz.Value = allSettingsL.btype_Siz;
            Base.Kv_Siz.Value = allSettingsL.bKv_Siz;
            Base.time_Calib.Value = (int)allSettingsL.time_Calib;
            Base.Tmax_hod.Value = (int)allSettingsL.Tmax_hod;
            Base.type_Kv.Value = allSettingsL.btype_Kv;
            Base.KvAv.Value = allSettingsL.KvAv;
            Base.KvMax.Value = allSettingsL.KvMax;
            Base.KvMin.Value = allSettingsL.KvMin;
            //Контроллер на связи. Нужно для обеспечения блокировок
            Base.CRC = allSettingsL.strCRC;
            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.Value = (int)allSettingsL.type_TC;

            //одна схема
            ShSettings.SelectedId.Value = (int)allSettingsL.SR;
            for (int i = 0; i < 4; i++)
            {
                // Tmax, Tmin and sensT must each hold at least four entries, or the loop throws
                // IndexOutOfRangeException.
                ShSettings.SelectShema.IKs[i].Max.Value = allSettingsL.Tmax[i];
                ShSettings.SelectShema.IKs[i].Min.Value = allSettingsL.Tmin[i];
                // Only the value 1 counts as enabled. Any other value, 2 for example, gives false.
                ShSettings.SelectShema.IKs[i].IsEnabled.Value = allSettingsL.sensT[i] == 1;
            }

            ShSettings.SelectShema.Ch.Value = allSettingsL.Vl_o;
            ShSettings.SelectShema.Cr.Value = allSettingsL.Vl_p;
            ShSettings.SelectShema.TC.Value = allSettingsL.Tzad;
            ShSettings.SelectShema.PIDcdif.Value = allSettingsL.Kdif;
            ShSettings.SelectShema.PIDcint.Value = allSettingsL.Kint;
         
            // настройки отопительного графика
            ShSettings.Graph.Basis.Tmin.Value = allSettingsL.Tnmin;
            ShSettings.Graph.Basis.T11.Value = allSettingsL.Tpmax;
            // The top of the graph scale follows the supply maximum. Tpmax = 95 gives GraphMax =
            // 100.
            ShSettings.Graph.Basis.GraphMax.SetValue_n(allSettingsL.Tpmax + 5);
            ShSettings.Graph.Basis.T21.Value = allSettingsL.Tomax;
            ShSettings.Graph.Basis.Tn.Value = allSettingsL.Tpb;
            // The x-axis limit is Tpb + 1. Tpb = 20 gives 21.
            ShSettings.Graph.Basis.GraphXMax.SetValue_n(allSettingsL.Tpb + 1);
            // Only Tpod and Tobr are read back into the points. Tnar is not used on this path.
            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].Value = allSettingsL.Tpod[i];
                ShSettings.Graph.Values2[i + 1].Value = allSettingsL.Tobr[i];
            }
            //настройки энегосбережения
            economy.Emodes1.Teko.Value = allSettingsL.Teco1;
            economy.Emodes1.Heating.Value = (int)allSettingsL.Pr1;
            economy.Emodes1.type_Eco.Value = (int)allSettingsL.type_Eco1;
            // The day selection is derived from type_Eco after the type itself has been set.
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);
            economy.Emodes1.Start = allSettingsL.start_Eco1;
            economy.Emodes1.Stop = allSettingsL.stop_Eco1;
            economy.Emodes2.Teko.Value = allSettingsL.Teco2;
            economy.Emodes2.Heating.Value = (int)allSettingsL.Pr2;
            economy.Emodes2.type_Eco.Value = (int)allSettingsL.type_Eco2;
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);
            // The first pass loads all 16 ranges. The second pass then marks each range as having
            // a value or not.
            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Ranges[i].TBegin = allSettingsL.start_Eco3[i];
                economy.Emodes3.Ranges[i].TEnd = allSettingsL.stop_Eco3[i];
                economy.Emodes3.Ranges[i].Teco.Value = allSettingsL.Teco3[i];
                economy.Emodes3.Ranges[i].H.Value = (int)allSettingsL.Pr3[i];
            }
            for (int i = 0; i < 16; i++)
            {
                // Each range is made the Selected one before it is flagged. After the loop,
                // Selected is range 15.
                economy.Emodes3.Selected = economy.Emodes3.Ranges[i];
                // A range counts as set only when both its start and its stop are non-zero. Start
                // 480 with stop 0 gives false. The single & evaluates both comparisons.
                if (allSettingsL.start_Eco3[i] != 0 & allSettingsL.stop_Eco3[i] != 0)
                {
                    economy.Emodes3.Ranges[i].SetItHasValue_and_event(true);
                }
                else
                {
                    economy.Emodes3.Ranges[i].SetItHasValue_and_event(false);
                }
            }
            economy.Emodes4.Teko.Value = allSettingsL.Teco4;
            economy.Emodes4.Heating.Value = (int)allSettingsL.Pr4;
            economy.Emodes4.type_Eco.Value = (int)allSettingsL.type_Eco4;
            economy.Emodes4.Start = allSettingsL.start_Eco4;
            economy.Emodes4.Stop = allSettingsL.stop_Eco4;
        }
        //---------------------------------------------------------------------
        public void FromLigthToPrev(Common.DATA.AllSettingsL allSettingsL)
        {
            // Writes the record into the previous values (PrevValue or SetPrevValue1), not into
            // the current ones. This sets the baseline that the HasChanged tests compare against.
            Base.SerNum.PrevValue = allSettingsL.sn;
            Base.prev_mask_ns_out1i = allSettingsL.mask_ns_out;
            //базовые настройки 
            Base.Address.PrevValue = (int)allSettingsL.Adress;
            Base.BaudRate.PrevValue = (int)allSettingsL.speed;
            Base.RS485maste.PrevValue = allSettingsL.btype_rs485;
            // For these fields the previous value goes through SetPrevValue1 instead of the
            // PrevValue property.
            Base.TimeBreake.SetPrevValue1(allSettingsL.btime_shift);
            Base.time_regul.PrevValue = (int)allSettingsL.time_regul;
            Base.time_long.PrevValue = (int)allSettingsL.time_long;
            Base.time_short.PrevValue = (int)allSettingsL.time_short;
            Base.Tnch.PrevValue = allSettingsL.Tnch;
            Base.Trr.PrevValue = allSettingsL.Trr;
            Base.type_Siz.SetPrevValue1(allSettingsL.btype_Siz);
            Base.Kv_Siz.SetPrevValue1(allSettingsL.bKv_Siz);
            Base.time_Calib.PrevValue = (int)allSettingsL.time_Calib;
            Base.Tmax_hod.PrevValue = (int)allSettingsL.Tmax_hod;
            Base.type_Kv.SetPrevValue1(allSettingsL.btype_Kv);
            Base.KvAv.PrevValue = allSettingsL.KvAv;
            Base.KvMax.PrevValue = allSettingsL.KvMax;
            Base.KvMin.PrevValue = allSettingsL.KvMin;
            //Контроллер на связи. Нужно для обеспечения блокировок
            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.PrevValue = (int)allSettingsL.type_TC;

            //одна схема
            ShSettings.SelectedId.eHAS_Changed -= new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            ShSettings.SelectedId.SetPrevValue1( (int)allSettingsL.SR);
            // Id gets the same previous schema number as SelectedId.
            ShSettings.Id.PrevValue = (int)allSettingsL.SR;
            for (int i = 0; i < 4; i++)
            {
                ShSettings.SelectShema.IKs[i].Max.PrevValue = allSettingsL.Tmax[i];
                ShSettings.SelectShema.IKs[i].Min.PrevValue = allSettingsL.Tmin[i];
                ShSettings.SelectShema.IKs[i].IsEnabled.SetPrevValue1(allSettingsL.sensT[i] == 1 );
            }

            ShSettings.SelectShema.Ch.PrevValue = allSettingsL.Vl_o;
            ShSettings.SelectShema.Cr.PrevValue = allSettingsL.Vl_p;
            ShSettings.SelectShema.TC.PrevValue = allSettingsL.Tzad;
            ShSettings.SelectShema.PIDcdif.PrevValue = allSettingsL.Kdif;
            ShSettings.SelectShema.PIDcint.PrevValue = allSettingsL.Kint;
           
            // настройки отопительного графика
            ShSettings.Graph.Basis.Tmin.PrevValue = allSettingsL.Tnmin;
            ShSettings.Graph.Basis.T11.PrevValue = allSettingsL.Tpmax;
            ShSettings.Graph.Basis.T21.PrevValue = allSettingsL.Tomax;
            ShSettings.Graph.Basis.Tn.PrevValue = allSettingsL.Tpb; 
            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].PrevValue = allSettingsL.Tpod[i];
                ShSettings.Graph.Values2[i + 1].PrevValue = allSettingsL.Tobr[i];
            }
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            //настройки энегосбережения
            economy.Emodes1.Teko.PrevValue = allSettingsL.Teco1;
            economy.Emodes1.Heating.PrevValue = (int)allSettingsL.Pr1;
            economy.Emodes1.type_Eco.PrevValue = (int)allSettingsL.type_Eco1;
            // SetDays is also called here, from the type value being loaded as the baseline.
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);
            economy.Emodes1.SetStartPrev(allSettingsL.start_Eco1);
            economy.Emodes1.SetStopPrev(allSettingsL.stop_Eco1);
            economy.Emodes2.Teko.PrevValue = allSettingsL.Teco2;
            economy.Emodes2.Heating.PrevValue = (int)allSettingsL.Pr2;
            economy.Emodes2.type_Eco.PrevValue = (int)allSettingsL.type_Eco2;
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);             
            economy.Emodes4.Teko.PrevValue = allSettingsL.Teco4;
            economy.Emodes4.Heating.PrevValue =(int)allSettingsL.Pr4;
            economy.Emodes4.type_Eco.PrevValue = (int)allSettingsL.type_Eco4;
            economy.Emodes4.SetStartPrev(allSettingsL.start_Eco4);
            economy.Emodes4.SetStopPrev(allSettingsL.stop_Eco4);
         }
        //---------------------------------------------------------------------
        public void FromLigth_2(Common.DATA.AllSettingsL allSettingsL)
        {
            // Loads a record as the new clean state. SetValue_n is used throughout, the change and
            // error flags are cleared, and the subscriptions are dropped while values are written
            // and then restored.
            Base.SerNum.SetValue_n(allSettingsL.sn);
            // The mask is passed through mask_ns and also stored directly. bfmask_ns_out1 is then
            // cleared.
            Base.mask_ns(allSettingsL.mask_ns_out);
            Base.mask_ns_out1i = allSettingsL.mask_ns_out;
            Base.bfmask_ns_out1 = false;
            //базовые настройки 
            Base.Address.SetValue_n((int)allSettingsL.Adress);
            Base.BaudRate.SetValue_n((int)allSettingsL.speed);
            Base.RS485maste.SetValue_n(allSettingsL.btype_rs485);
            Base.TimeBreake.SetValue_n(allSettingsL.btime_shift);
            Base.time_regul.SetValue_n((int)allSettingsL.time_regul);
            Base.time_long.SetValue_n((int)allSettingsL.time_long);
            Base.time_short.SetValue_n((int)allSettingsL.time_short);
            Base.Tnch.SetValue_n(allSettingsL.Tnch);
            Base.Trr.SetValue_n(allSettingsL.Trr);
            Base.type_Siz.SetValue_n(allSettingsL.btype_Siz);
            Base.Kv_Siz.SetValue_n(allSettingsL.bKv_Siz);
            Base.time_Calib.SetValue_n((int)allSettingsL.time_Calib);
            Base.Tmax_hod.SetValue_n((int)allSettingsL.Tmax_hod);
            Base.type_Kv.SetValue_n(allSettingsL.btype_Kv);
            Base.KvAv.SetValue_n(allSettingsL.KvAv);
            Base.KvMax.SetValue_n(allSettingsL.KvMax);
            Base.KvMin.SetValue_n(allSettingsL.KvMin);
            //Контроллер на связи. Нужно для обеспечения блокировок
            Base.CRC = allSettingsL.strCRC;
            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.SetValue_n((int)allSettingsL.type_TC);
           
            //одна схема
            ShSettings.SelectedId.eHAS_Changed -= new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            // The change state of both groups is reset before new values are written. The
            // ShSettings selection subscription is dropped until SUbselectedId.
            Base.Unchanged();
            ShSettings.UnSUbselectedId();
            ShSettings.Unchanged();
            ShSettings.Update();
            // SelectedId and Id both get the loaded schema number.
            ShSettings.SelectedId.SetValue_n((int)allSettingsL.SR);
            ShSettings.Id.SetValue_n((int)allSettingsL.SR);
            // The schema's own subscriptions are off while its fields are written. onselectchL is
            // called with the loaded number before the IKs and coefficients are filled.
            ShSettings.SelectShema.Unsubscribe();
            ShSettings.onselectchL((int)allSettingsL.SR);
            for (int i = 0; i < 4; i++)
            {
                ShSettings.SelectShema.IKs[i].Max.SetValue_n(allSettingsL.Tmax[i]);
                ShSettings.SelectShema.IKs[i].Min.SetValue_n(allSettingsL.Tmin[i]);
                ShSettings.SelectShema.IKs[i].IsEnabled.SetValue_n(allSettingsL.sensT[i] == 1);
            }

            ShSettings.SelectShema.Ch.SetValue_n(allSettingsL.Vl_o);
            ShSettings.SelectShema.Cr.SetValue_n(allSettingsL.Vl_p);
            ShSettings.SelectShema.TC.SetValue_n(allSettingsL.Tzad);
            ShSettings.SelectShema.PIDcdif.SetValue_n(allSettingsL.Kdif);
            ShSettings.SelectShema.PIDcint.SetValue_n(allSettingsL.Kint);
            // Subscriptions are restored in reverse order: the schema first, then the selection,
            // followed by an Update of the schema.
            ShSettings.SelectShema.subscribe();
            ShSettings.SUbselectedId();
            ShSettings.SelectShema.Update();
            //-------------------6ч-------------------
            ShSettings.Graph.UnSubscribe();
             
            ShSettings.Graph.Basis.Tmin.SetValue_n(allSettingsL.Tnmin);
            ShSettings.Graph.Basis.T11.SetValue_n(allSettingsL.Tpmax);
            // Same scale rules as in FromLigth: GraphMax = Tpmax + 5 and GraphXMax = Tpb + 1.
            ShSettings.Graph.Basis.GraphMax.SetValue_n(allSettingsL.Tpmax + 5);
            ShSettings.Graph.Basis.T21.SetValue_n(allSettingsL.Tomax);
            ShSettings.Graph.Basis.Tn.SetValue_n(allSettingsL.Tpb);
            ShSettings.Graph.Basis.GraphXMax.SetValue_n(allSettingsL.Tpb + 1);
            // The recalculation and labels run after the basis values are set. The loaded points
            // are written afterwards, so no later recalc in this method replaces them.
            ShSettings.Graph.recalcvalue1_n();
            ShSettings.Graph.recalcvalue2_n();
            ShSettings.Graph.SetLabel();
            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].SetValue_n( allSettingsL.Tpod[i]);
                ShSettings.Graph.Values2[i + 1].SetValue_n(allSettingsL.Tobr[i]);
                
            }
            // The graph flags are cleared before events are switched back on.
            ShSettings.Graph.ClearFlag();
            ShSettings.Graph.Subscribe();
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            //---------ЭКОНОМИЯ---------
            economy.Emodes1.Teko.SetValue_n(allSettingsL.Teco1);
            economy.Emodes1.Heating.SetValue_n( (int)allSettingsL.Pr1);
            economy.Emodes1.type_Eco.SetValue_n((int)allSettingsL.type_Eco1);
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);
            economy.Emodes1.SetStart(allSettingsL.start_Eco1);
            economy.Emodes1.SetStop(allSettingsL.stop_Eco1);
            // After each mode is loaded, its HasChanged and HasError are forced to false so that
            // the loaded data counts as unchanged and free of errors.
            economy.Emodes1.HasChanged = false;
            economy.Emodes1.HasError = false;
            economy.Emodes2.Teko.SetValue_n(allSettingsL.Teco2);
            economy.Emodes2.Heating.SetValue_n((int)allSettingsL.Pr2);
            economy.Emodes2.type_Eco.SetValue_n((int)allSettingsL.type_Eco2);
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);
            economy.Emodes2.HasChanged = false;
            economy.Emodes2.HasError = false;
            // Same two passes as in FromLigth, but using the _n setters. A range is flagged as set
            // only when both its start and its stop are non-zero.
            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Ranges[i].TBegin = allSettingsL.start_Eco3[i];
                economy.Emodes3.Ranges[i].TEnd = allSettingsL.stop_Eco3[i];
                economy.Emodes3.Ranges[i].Teco.SetValue_n(allSettingsL.Teco3[i]);
                economy.Emodes3.Ranges[i].H.SetValue_n((int)allSettingsL.Pr3[i]);
            }
            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Selected = economy.Emodes3.Ranges[i];
                if (allSettingsL.start_Eco3[i] != 0 & allSettingsL.stop_Eco3[i] != 0)
                {
                    economy.Emodes3.Ranges[i].SetItHasValue_and_event_n(true);
                }else
                {
                    economy.Emodes3.Ranges[i].SetItHasValue_and_event_n(false);
                }
            }                                 
            economy.Emodes3.HasChanged = false;
            economy.Emodes3.HasError = false;
            economy.Emodes4.Teko.SetValue_n(allSettingsL.Teco4);
            economy.Emodes4.Heating.SetValue_n((int)allSettingsL.Pr4);
            economy.Emodes4.type_Eco.SetValue_n((int)allSettingsL.type_Eco4);
             economy.Emodes4.SetStart(allSettingsL.start_Eco4);
              economy.Emodes4.SetStop(allSettingsL.stop_Eco4);
            economy.Emodes4.HasChanged = false;
            economy.Emodes4.HasError = false;
        }

        /// <summary>
        /// The preset decision is recomputed only when the schema number changes. Leaving schema 0
        /// sets needupdate to false, and any other change sets it to true. If Prev equals Num, the
        /// earlier needupdate value is kept, for example the true set by CreateNew.
        /// </summary>
        protected override void SelectedId_eHAS_Changed(object sender, UEventPools.ElementEventArgs eventArgs)
        {
            // Example: Prev 2 and Num 3 give true, so the presets are applied. Prev 0 and Num 3
            // give false, so nothing is reset. needupdate is not cleared after the presets are
            // applied.
            if (ShSettings.SelectShema.Prev != ShSettings.SelectShema.Num)
            {
                if (ShSettings.SelectShema.Prev != 0)
                {
                    needupdate = true; 
                }
                else
                {
                    needupdate = false;
                }
            }

            if (needupdate)
            {
                // contain0 chooses between two presets of regulation time, pulse times and Tnch
                // limits.
                bool sh0 = ShSettings.SelectShema.contain0();
                if (sh0)
                {
                    // Preset used when contain0 is true: 120, 5 and 2 for the times, Tnch 1, with
                    // an upper limit of 30.
                    Base.time_regul.Value = 120;
                    Base.time_long.Value = 5;
                    Base.time_short.Value = 2;
                    Base.Tnch.Value = 1;
                    Base.Tnch.Max = 30;
                    // The three connection types ending in _24 lower the Tnch minimum to 0.1. All
                    // others keep it at 1.
                    if (Singleton<AppContext>.Instance.CT == ConnectionType.File710_24 || Singleton<AppContext>.Instance.CT == ConnectionType.Dev710_24 || Singleton<AppContext>.Instance.CT == ConnectionType.noConnect_24)
                    {
                        Base.Tnch.Min = 0.1f;
                    }
                    else
                    {
                        Base.Tnch.Min = 1;
                    }

                    // The label of Tnch depends on the preset. Validate runs after Value, Max and
                    // Min are all set, so the check uses the new limits.
                    Base.Tnch.Name = "Зона нечувствительности (Тнч)";
                    Base.Tnch.Validate();
                }
                else
                {
                    // Preset used when contain0 is false: 10, 5 and 1 for the times, Tnch 2, with
                    // an upper limit of 15.
                    Base.time_regul.Value = 10;
                    Base.time_long.Value = 5;
                    Base.time_short.Value = 1;
                    Base.Tnch.Value = 2;
                    Base.Tnch.Max = 15;
                    if (Singleton<AppContext>.Instance.CT == ConnectionType.File710_24 || Singleton<AppContext>.Instance.CT == ConnectionType.Dev710_24 || Singleton<AppContext>.Instance.CT == ConnectionType.noConnect_24)
                    {
                        Base.Tnch.Min = 0.1f;
                    }
                    else
                    {
                        Base.Tnch.Min = 1f;
                    }
                    Base.Tnch.Name = "dT1";
                    Base.Tnch.Validate();
                }
                // Listeners learn which preset was applied through the sh0 flag in the event
                // arguments.
                OnShem_Changed(this, new UEventPools.ElementEventArgs(sh0));
            }
           
        }
        protected override void OnShem_Changed(object sender, UEventPools.ElementEventArgs eventargs)
        {
            // Passes the call unchanged to the base implementation.
            base.OnShem_Changed(sender, eventargs);
        }
    }
}
