/*
 * Holds the full settings model of a thermostat unit (base settings, scheme with graph, economy
 * modes) and converts it to and from the flat AllSettingsLOld record. toLigth packs the current
 * values and per-block change flags into that record. FromLigth, FromLigthToPrev and FromLigth_2
 * unpack a record into current values, into previous values, or into a full reload with change
 * state cleared; FromLigthBuffer uses the last of these. Print builds six report data sets from
 * the same models and hands them to PasportReport. When the selected scheme changes,
 * SelectedId_eHAS_Changed resets the drive timing fields to defaults chosen by the new scheme.
 */
using System;
using System.Collections.Generic;
using Termostat.Unit.Base;
using Termostat.Common.DATA;
using Termostat.Common.DATA.Base;
using Termostat.Common.DATA.Old;
using Termostat.units;
using Termostat.ContentClasess;
using Unversal.Interfaces;
using System.Windows;
using Unversal.SectionSettings;
using System.IO;
using Termostat.Common.Interfaces;
using IxneTra.GUI.UserControls.Element;
using IxneTra.GUI.Forms;
using Termostat._710.Reports;
using System.ComponentModel;
using Termostat.Common.EventPoolEnum;

namespace Termostat.Unit.Old
{
    /// <summary>
    /// Inherits economy, the background worker and the change and error plumbing from
    /// AllSettingsBase; this class supplies the Old model types and the field layout of
    /// AllSettingsLOld.
    /// </summary>
    public class AllSettingsOld : AllSettingsBase
    {


        /// <summary>
        /// Backing field for Base; it is set through the property so that bindings get a change
        /// notification.
        /// </summary>
        protected BasisSettigsOld _Base;

   
        /// <summary>
        /// Backing field for ShSettings, assigned in OnCreate through the property.
        /// </summary>
        protected SettingsOld _ShSettings;




        /// <summary>
        /// Builds the three models first, then wires the exit event, the background worker and the
        /// error and change handlers. The wiring reads the models, so the creation lines must stay
        /// ahead of it.
        /// </summary>
        protected override void OnCreate()
        {

            Base = new BasisSettigsOld();


            ShSettings = new SettingsOld();


            economy = new Economy();



            NeedWait = false;


            WaitText = true;


            // The event pool is keyed by event name, so OnExit is registered under the ToString
            // text of the OnExit enum member.
            Singleton<Termostat.units.AppContext>.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);

            // The worker allows cancellation, so CancelAsync is accepted on it; DoWork and
            // completion go to the _BWorker_ handlers.
            _BWorker = new System.ComponentModel.BackgroundWorker();

            _BWorker.WorkerSupportsCancellation = true;

            _BWorker.DoWork += this._BWorker_DoWork;

            _BWorker.RunWorkerCompleted += this._BWorker_RunWorkerCompleted;


            PeriodValue = 1;

            WaitText = false;


            wassave = false;

            isnblock = true;

            // Error events from Base, ShSettings and economy all go to the single handler
            // Base_eHAS_Error.
            Base.eHAS_Error += Base_eHAS_Error;
            ShSettings.eHAS_Error += Base_eHAS_Error;

            // A change of the selected scheme number runs SelectedId_eHAS_Changed, which resets
            // the drive timing defaults. FromLigthToPrev and FromLigth_2 detach this handler while
            // they write SelectedId.
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);

            economy.eHAS_Error += Base_eHAS_Error;
        }

        public AllSettingsOld()
        {
        }

        #region Overload

        /// <summary>
        /// Assigning a new instance raises a property change for Base, but the handlers added in
        /// OnCreate stay attached to the previous instance.
        /// </summary>
        public BasisSettigsOld Base
        {
            get
            {
                return _Base;
            }

            set
            {
                _Base = value;

                OnPropertyChanged(() => Base);
            }
        }

        /// <summary>
        /// The serial number goes in as a report parameter, and six data sets built from the
        /// current models are paired with names before PasportReport loads and shows them. Any
        /// exception raised while building or showing the report is caught and shown as an error
        /// message instead of propagating.
        /// </summary>
        public override void Print()
        {


            try
            {
                Report_info report_Info = new Report_info();

                report_Info.ReportParams = new UniversalSettings();

                report_Info.ReportParams.Setbykey("Settings", "Sernum", Base.SerNum.Value);


                string reportName = "ReportSettings.rdlc";


                // Reports are looked up in a Reports folder under the application base directory;
                // the RDLC file and the DataSet1.xsd schema read by the builders both live there.
                string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

                report_Info.filename1 = reportPath + reportName;


                PR = new PasportReport(report_Info);

                // Order matters: the names list below is filled in the same order, so each data
                // set and its name share an index.
                List<System.Data.DataSet> dss = new List<System.Data.DataSet>();
                dss.Add(CreateBaseDS());
                dss.Add(CreateShemaDS());
                dss.Add(ValveControlDS());
                dss.Add(ValveServiceDS());
                dss.Add(GraphDS());
                dss.Add(EconomyDS());
                PR.Ds = dss;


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

                PR.FormClosed += new System.Windows.Forms.FormClosedEventHandler(PR_FormClosed);

            }
            catch (Exception e)
            {
                Singleton<Termostat.units.AppContext>.Instance.ErrorReportMSG("Ошибка формирования отчета\n" + e.Message, "Печать Архивов", MsgType.Error);

            }

        }

        /// <summary>
        /// Builds the Economy table: one row for mode 1, one for mode 2, sixteen for the mode 3
        /// time ranges and one for mode 4, each carrying an index column.
        /// </summary>
        protected override System.Data.DataSet EconomyDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");
            // ReadXmlSchema creates the schema's tables, and clearing them leaves only the single
            // typed table added below. The other builders repeat the same steps.
            ds.Tables.Clear();


            DataSet1.EconomyDataTable table = new DataSet1.EconomyDataTable();

            table.AddEconomyRow("Режим1", economy.Emodes1.getString(), 0);
            table.AddEconomyRow("Режим2", economy.Emodes2.getString(), 1);


            // Range i gets index 2 + i, so the sixteen ranges take indexes 2 to 17; range 15, for
            // example, lands at 17, and mode 4 follows at 18.
            for (int i = 0; i < 16; i++)
            {
                table.AddEconomyRow("Режим3", economy.Emodes3.Ranges[i].getString(), 2 + i);
            }
            table.AddEconomyRow("Режим4", economy.Emodes4.getString(), 18);



            ds.Tables.Add(table);


            return ds;

        }

        /// <summary>
        /// Builds one Graph row from the four basis points, six Temteraturel values and six points
        /// each from Values1 and Values2.
        /// </summary>
        protected override System.Data.DataSet GraphDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");

            ds.Tables.Clear();

            GraphzOld g = ShSettings.Graph;
            DataSet1.GraphDataTable table = new DataSet1.GraphDataTable();
            // Every value is cast to int, which truncates toward zero, so 12.7 prints as 12.
            // Values1 and Values2 are read from index 1 to 6 while Temteraturel is read from 0 to
            // 5, the same offset that toLigth uses.
            table.AddGraphRow((int)g.Basis.Tmin.Value, (int)g.Basis.Tn.Value, (int)g.Basis.T11.Value, (int)g.Basis.T21.Value,
                (int)g.Temteraturel[0].Value, (int)g.Temteraturel[1].Value, (int)g.Temteraturel[2].Value, (int)g.Temteraturel[3].Value, (int)g.Temteraturel[4].Value, (int)g.Temteraturel[5].Value,
                (int)g.Values1[1].Value, (int)g.Values1[2].Value, (int)g.Values1[3].Value, (int)g.Values1[4].Value, (int)g.Values1[5].Value, (int)g.Values1[6].Value,
                (int)g.Values2[1].Value, (int)g.Values2[2].Value, (int)g.Values2[3].Value, (int)g.Values2[4].Value, (int)g.Values2[5].Value, (int)g.Values2[6].Value);
            ds.Tables.Add(table);

            return ds;
        }

        /// <summary>
        /// Builds one ValveService row from Base; the three Kv values are truncated to int and the
        /// other fields go in as stored.
        /// </summary>
        protected override System.Data.DataSet ValveServiceDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");

            ds.Tables.Clear();

            DataSet1.ValveServiceDataTable table = new DataSet1.ValveServiceDataTable();
            table.AddValveServiceRow(Base.type_Siz.Value, Base.Kv_Siz.Value, Base.time_Calib.Value, Base.type_Kv.Value, (int)Base.KvMax.Value, (int)Base.KvMin.Value, (int)Base.KvAv.Value);
            ds.Tables.Add(table);

            return ds;
        }

        /// <summary>
        /// Builds one ValveControl row from Base, with Tnch and Trr truncated to int.
        /// </summary>
        protected override System.Data.DataSet ValveControlDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");

            ds.Tables.Clear();

            DataSet1.ValveControlDataTable table = new DataSet1.ValveControlDataTable();
            table.AddValveControlRow(Base.Tmax_hod.Value, Base.time_regul.Value, Base.time_long.Value, Base.time_short.Value, (int)Base.Tnch.Value, (int)Base.Trr.Value);
            ds.Tables.Add(table);

            return ds;
        }

        /// <summary>
        /// Builds four Shema rows, one per IK of the selected scheme, numbered 1 to 4.
        /// </summary>
        protected override System.Data.DataSet CreateShemaDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");

            ds.Tables.Clear();

            ShemaB sh = ShSettings.SelectShema;
            DataSet1.ShemaDataTable table = new DataSet1.ShemaDataTable();
            // The scheme-wide fields (selected id, type_TC, Ch, Cr, PID coefficients, TC, HasCh,
            // HasCr) repeat on every row, and the last four columns are fixed at 0, 0, false and
            // false.
            for (int i = 0; i < 4; i++)
            {
                table.AddShemaRow(ShSettings.SelectedId.Value, sh.IKs[i].IsEnabled.Value, (int)sh.IKs[i].Min.Value, (int)sh.IKs[i].Max.Value, sh.IKs[i].Header, i + 1, Base.type_TC.Value,
                    (int)sh.Ch.Value, (int)sh.Cr.Value, sh.PIDcint.Value, sh.PIDcdif.Value, (int)sh.TC.Value, sh.HasCh, sh.HasCr, 0, 0, false, false);
            }
            ds.Tables.Add(table);

            return ds;
        }

        /// <summary>
        /// Builds one Base row with the communication fields and mask_ns_out1 from Base.
        /// </summary>
        protected override System.Data.DataSet CreateBaseDS()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.DataSetName = "DataSet1";

            string reportPath = Path.GetFullPath(Convert.ToString(AppDomain.CurrentDomain.GetData("APPBASE")) + "\\Reports\\");

            ds.ReadXmlSchema(reportPath + "DataSet1.xsd");

            ds.Tables.Clear();

            DataSet1.BaseDataTable table = new DataSet1.BaseDataTable();
            table.AddBaseRow(Base.Address.Value, Base.BaudRate.Value, Base.Address2.Value, Base.RS485maste.Value, Base.TimeBreake.Value, Base.mask_ns_out1);
            ds.Tables.Add(table);

            return ds;
        }



        /// <summary>
        /// Replacing the scheme settings raises a property change, but the error and SelectedId
        /// handlers from OnCreate remain attached to the previous object.
        /// </summary>
        public SettingsOld ShSettings
        {
            get
            {
                return _ShSettings;
            }

            set
            {
                _ShSettings = value;

                OnPropertyChanged(() => ShSettings);
            }
        }



        /// <summary>
        /// Установить маски обновления сабнитов
        /// </summary>
        /// <param name="allSettingsL"></param>
        protected void SetFlags(ref AllSettingsLOld allSettingsL)
        {


            // Each slot marks one block as changed: slots 0, 1, 4, 8 and 9 come from Base, slots 2
            // and 3 from the scheme settings, and slots 5 to 7 from economy. SettingsOld's
            // HasCfg1Changed and HasCfg2Changed both include SelectedId.HasChanged, so a scheme
            // switch sets slots 2 and 3 together.
            allSettingsL.HasChanged[0] = Base.HasChangedOnlyConnect();

            allSettingsL.HasChanged[1] = this.Base.HasConfChanged();

            allSettingsL.HasChanged[2] = ShSettings.HasCfg1Changed();

            allSettingsL.HasChanged[3] = ShSettings.HasCfg2Changed();


            allSettingsL.HasChanged[4] = Base.HasCfg2_1Changed();


            allSettingsL.HasChanged[5] = economy.HasE124Changed();

            allSettingsL.HasChanged[6] = economy.Emodes3.HasChanged;

            allSettingsL.HasChanged[7] = economy.Emodes3.HasChanged;

            allSettingsL.HasChanged[8] = Base.HasCfg3Changed();
            allSettingsL.HasChanged[9] = Base.SerNum.HasChanged;

        }


        /// <summary>
        /// Packs the current values into a new AllSettingsLOld: factory bytes first, then the
        /// change flags, then the field blocks in the order base, scheme, graph, economy. Arrays
        /// are allocated here at fixed sizes: 4 for sensors, 6 for graph points and 16 for mode 3
        /// ranges.
        /// </summary>
        public override AllSettingsBaseL toLigth(byte[] factory)
        {

            AllSettingsLOld allSettingsL = new AllSettingsLOld();

            // Copies factory into Factory starting at index 0. A null factory throws, and CopyTo
            // throws ArgumentException if factory is longer than the destination array.
            factory.CopyTo(allSettingsL.Factory, 0);

            // Flags are taken from the models' current change state before any field is copied.
            SetFlags(ref allSettingsL);


            allSettingsL.sn = Base.SerNum.Value;
            allSettingsL.mask_ns_out = Base.mask_ns_out1i;

            ///cfg1
            allSettingsL.Adress = (uint)Base.Address.Value;
            // These int to uint casts run unchecked by default, so a negative value such as -1
            // becomes 4294967295 instead of throwing.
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


            // CRC and CurrentDtime are plain properties and are copied as they are, not through a
            // Value wrapper.
            allSettingsL.strCRC = Base.CRC;
            allSettingsL.CurrentDtime = Base.CurrentDtime;
            allSettingsL.type_TC = (uint)Base.type_TC.Value;


            //Shema
            allSettingsL.SR = (uint)ShSettings.SelectedId.Value;
            allSettingsL.Tmax = new float[4];
            allSettingsL.Tmin = new float[4];
            allSettingsL.sensT = new uint[4];

            for (int i = 0; i < 4; i++)
            {
                allSettingsL.Tmax[i] = ShSettings.SelectShema.IKs[i].Max.Value;
                allSettingsL.Tmin[i] = ShSettings.SelectShema.IKs[i].Min.Value;
                // An enabled sensor is stored as 1 and a disabled one as 0.
                allSettingsL.sensT[i] = (uint)(ShSettings.SelectShema.IKs[i].IsEnabled.Value == true ? 1 : 0);
            }

            allSettingsL.Vl_o = ShSettings.SelectShema.Ch.Value;
            allSettingsL.Vl_p = ShSettings.SelectShema.Cr.Value;
            allSettingsL.Tzad = ShSettings.SelectShema.TC.Value;

            allSettingsL.Kdif = ShSettings.SelectShema.PIDcdif.Value;
            allSettingsL.Kint = ShSettings.SelectShema.PIDcint.Value;

            allSettingsL.Tnmin = ShSettings.Graph.Basis.Tmin.Value;
            allSettingsL.Tpmax = ShSettings.Graph.Basis.T11.Value;
            allSettingsL.Tomax = ShSettings.Graph.Basis.T21.Value;
            allSettingsL.Tpb = ShSettings.Graph.Basis.Tn.Value;

            allSettingsL.Tpod = new float[6];
            allSettingsL.Tnar = new float[6];
            allSettingsL.Tobr = new float[6];

            // The graph arrays are shifted by one: Tpod[i] and Tobr[i] come from Values1[i + 1]
            // and Values2[i + 1], so index 0 of those lists is never packed, while Tnar[i] comes
            // straight from Temteraturel[i].
            for (int i = 0; i < 6; i++)
            {
                allSettingsL.Tpod[i] = ShSettings.Graph.Values1[i + 1].Value;
                allSettingsL.Tobr[i] = ShSettings.Graph.Values2[i + 1].Value;
                allSettingsL.Tnar[i] = ShSettings.Graph.Temteraturel[i].Value;
            }

            allSettingsL.Teco1 = economy.Emodes1.Teko.Value;
            allSettingsL.Pr1 = (uint)economy.Emodes1.Heating.Value;
            allSettingsL.type_Eco1 = (uint)economy.Emodes1.type_Eco.Value;
            allSettingsL.start_Eco1 = economy.Emodes1.Start;
            allSettingsL.stop_Eco1 = economy.Emodes1.Stop;



            allSettingsL.Teco2 = economy.Emodes2.Teko.Value;
            allSettingsL.Pr2 = (uint)economy.Emodes2.Heating.Value;
            allSettingsL.type_Eco2 = (uint)economy.Emodes2.type_Eco.Value;



            allSettingsL.start_Eco3 = new uint[16];
            allSettingsL.stop_Eco3 = new uint[16];
            allSettingsL.Teco3 = new float[16];
            allSettingsL.Pr3 = new uint[16];


            // Each range contributes its begin and end times, Teco and H. On the way back,
            // FromLigth treats a range as empty when its begin or its end is 0.
            for (int i = 0; i < 16; i++)
            {
                allSettingsL.start_Eco3[i] = economy.Emodes3.Ranges[i].TBegin;
                allSettingsL.stop_Eco3[i] = economy.Emodes3.Ranges[i].TEnd;
                allSettingsL.Teco3[i] = economy.Emodes3.Ranges[i].Teco.Value;
                allSettingsL.Pr3[i] = (uint)economy.Emodes3.Ranges[i].H.Value;
            }


            allSettingsL.Teco4 = economy.Emodes4.Teko.Value;
            allSettingsL.Pr4 = (uint)economy.Emodes4.Heating.Value;
            allSettingsL.type_Eco4 = (uint)economy.Emodes4.type_Eco.Value;
            allSettingsL.start_Eco4 = economy.Emodes4.Start;
            allSettingsL.stop_Eco4 = economy.Emodes4.Stop;

            return allSettingsL;
        }

        /// <summary>
        /// Writes a record back into the current values through the Value setters, mirroring
        /// toLigth field by field. Unlike FromLigthToPrev and FromLigth_2, it leaves the SelectedId
        /// change handler attached while writing SelectedId, and it does not clear any change or
        /// error flags.
        /// </summary>
        public void FromLigth(AllSettingsLOld allSettingsL)
        {

            Base.SerNum.Value = allSettingsL.sn;
            Base.mask_ns_out1i = allSettingsL.mask_ns_out;

            ///cfg1
            Base.Address.Value = (int)allSettingsL.Adress;
            // Casts back from uint; in the default unchecked context, a stored value above
            // int.MaxValue wraps to a negative int.
            Base.BaudRate.Value = (int)allSettingsL.speed;
            Base.Address2.Value = (int)allSettingsL.dop_adr;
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


            Base.CRC = allSettingsL.strCRC;
            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.Value = (int)allSettingsL.type_TC;


            //Shema
            ShSettings.SelectedId.Value = (int)allSettingsL.SR;

            // Only a value of exactly 1 enables a sensor; 0, 2 or any other value disables it.
            for (int i = 0; i < 4; i++)
            {
                ShSettings.SelectShema.IKs[i].Max.Value = allSettingsL.Tmax[i];
                ShSettings.SelectShema.IKs[i].Min.Value = allSettingsL.Tmin[i];
                ShSettings.SelectShema.IKs[i].IsEnabled.Value = (allSettingsL.sensT[i] == 1);
            }

            ShSettings.SelectShema.Ch.Value = allSettingsL.Vl_o;
            ShSettings.SelectShema.Cr.Value = allSettingsL.Vl_p;
            ShSettings.SelectShema.TC.Value = allSettingsL.Tzad;

            ShSettings.SelectShema.PIDcdif.Value = allSettingsL.Kdif;
            ShSettings.SelectShema.PIDcint.Value = allSettingsL.Kint;

            ShSettings.Graph.Basis.Tmin.Value = allSettingsL.Tnmin;
            ShSettings.Graph.Basis.T11.Value = allSettingsL.Tpmax;
            ShSettings.Graph.Basis.T21.Value = allSettingsL.Tomax;
            ShSettings.Graph.Basis.Tn.Value = allSettingsL.Tpb;

            // Each Tnar value is written twice: into Temteraturel[i] and into the temperature
            // array at i + 1, the same one-step offset used for Values1 and Values2.
            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].Value = allSettingsL.Tpod[i];
                ShSettings.Graph.Values2[i + 1].Value = allSettingsL.Tobr[i];
                ShSettings.Graph.Temteraturel[i].SetValue_n(allSettingsL.Tnar[i]);
                ShSettings.Graph.temperature[i + 1] = allSettingsL.Tnar[i];

            }
            // Labels are refreshed once, after all six points are in place.
            ShSettings.Graph.SetLabel();

            economy.Emodes1.Teko.Value = allSettingsL.Teco1;
            economy.Emodes1.Heating.Value = (int)allSettingsL.Pr1;
            economy.Emodes1.type_Eco.Value = (int)allSettingsL.type_Eco1;
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);

            economy.Emodes1.Start = allSettingsL.start_Eco1;
            economy.Emodes1.Stop = allSettingsL.stop_Eco1;



            economy.Emodes2.Teko.Value = allSettingsL.Teco2;
            economy.Emodes2.Heating.Value = (int)allSettingsL.Pr2;
            economy.Emodes2.type_Eco.Value = (int)allSettingsL.type_Eco2;
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);


            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Ranges[i].TBegin = allSettingsL.start_Eco3[i];
                economy.Emodes3.Ranges[i].TEnd = allSettingsL.stop_Eco3[i];
                economy.Emodes3.Ranges[i].Teco.Value = allSettingsL.Teco3[i];
                economy.Emodes3.Ranges[i].H.Value = (int)allSettingsL.Pr3[i];

            }

            // This second pass runs after every range holds its data. Each range becomes Selected
            // in turn and is marked as having a value only when both its begin and its end are
            // nonzero; for example, begin 0 with end 480 marks the range empty.
            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Selected = economy.Emodes3.Ranges[i];

                if ((allSettingsL.start_Eco3[i] != 0) && (allSettingsL.stop_Eco3[i] != 0))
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

        /// <summary>
        /// Writes a record into the previous values, through PrevValue or SetPrevValue1, rather
        /// than into the current ones. CurrentDtime is the only field written as a current value
        /// here.
        /// </summary>
        public void FromLigthToPrev(AllSettingsLOld allSettingsL)
        {

            Base.SerNum.PrevValue = allSettingsL.sn;
            Base.prev_mask_ns_out1i = allSettingsL.mask_ns_out;

            ///cfg1
            Base.Address.PrevValue = (int)allSettingsL.Adress;
            Base.BaudRate.PrevValue = (int)allSettingsL.speed;
            Base.Address2.PrevValue = (int)allSettingsL.dop_adr;
            Base.RS485maste.PrevValue = allSettingsL.btype_rs485;



            // Fields of this kind take their previous value through SetPrevValue1 instead of a
            // PrevValue setter.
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


            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.PrevValue = (int)allSettingsL.type_TC;


            //Shema


            ShSettings.SelectedId.eHAS_Changed -= new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);


            // The SelectedId change handler is detached just before this and is added back only
            // after the scheme and graph previous values are set, so setting the stored scheme
            // number does not reach SelectedId_eHAS_Changed through that subscription.
            ShSettings.SelectedId.SetPrevValue1((int)allSettingsL.SR);

            // Id receives the same scheme number as SelectedId.
            ShSettings.Id.PrevValue = (int)allSettingsL.SR;

            for (int i = 0; i < 4; i++)
            {
                ShSettings.SelectShema.IKs[i].Max.PrevValue = allSettingsL.Tmax[i];
                ShSettings.SelectShema.IKs[i].Min.PrevValue = allSettingsL.Tmin[i];
                ShSettings.SelectShema.IKs[i].IsEnabled.SetPrevValue1(allSettingsL.sensT[i] == 1);
            }

            ShSettings.SelectShema.Ch.PrevValue = allSettingsL.Vl_o;
            ShSettings.SelectShema.Cr.PrevValue = allSettingsL.Vl_p;
            ShSettings.SelectShema.TC.PrevValue = allSettingsL.Tzad;

            ShSettings.SelectShema.PIDcdif.PrevValue = allSettingsL.Kdif;
            ShSettings.SelectShema.PIDcint.PrevValue = allSettingsL.Kint;

            ShSettings.Graph.Basis.Tmin.PrevValue = allSettingsL.Tnmin;
            ShSettings.Graph.Basis.T11.PrevValue = allSettingsL.Tpmax;
            ShSettings.Graph.Basis.T21.PrevValue = allSettingsL.Tomax;
            ShSettings.Graph.Basis.Tn.PrevValue = allSettingsL.Tpb;

            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].PrevValue = allSettingsL.Tpod[i];
                ShSettings.Graph.Values2[i + 1].PrevValue = allSettingsL.Tobr[i];

            }

            // The handler is reattached here, before the economy previous values, which do not
            // involve SelectedId.
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);

            economy.Emodes1.Teko.PrevValue = allSettingsL.Teco1;
            economy.Emodes1.Heating.PrevValue = (int)allSettingsL.Pr1;
            economy.Emodes1.type_Eco.PrevValue = (int)allSettingsL.type_Eco1;
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);

            economy.Emodes1.SetStartPrev(allSettingsL.start_Eco1);
            economy.Emodes1.SetStopPrev(allSettingsL.stop_Eco1);



            economy.Emodes2.Teko.PrevValue = allSettingsL.Teco2;
            economy.Emodes2.Heating.PrevValue = (int)allSettingsL.Pr2;
            economy.Emodes2.type_Eco.PrevValue = (int)allSettingsL.type_Eco2;
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);


            economy.Emodes4.Teko.PrevValue = allSettingsL.Teco4;
            economy.Emodes4.Heating.PrevValue = (int)allSettingsL.Pr4;
            economy.Emodes4.type_Eco.PrevValue = (int)allSettingsL.type_Eco4;
            economy.Emodes4.SetStartPrev(allSettingsL.start_Eco4);
            economy.Emodes4.SetStopPrev(allSettingsL.stop_Eco4);


        }

        /// <summary>
        /// Performs a full reload from a record. Every field is written through SetValue_n, the
        /// scheme and graph subscriptions are suspended while those blocks are rebuilt, and change
        /// and error state is cleared for each block. FromLigthBuffer routes here.
        /// </summary>
        public void FromLigth_2(AllSettingsLOld allSettingsL)
        {

            Base.SerNum.SetValue_n(allSettingsL.sn);
            Base.mask_ns(allSettingsL.mask_ns_out);
            Base.mask_ns_out1i = allSettingsL.mask_ns_out;
            Base.bfmask_ns_out1 = false;

            ///cfg1
            Base.Address.SetValue_n((int)allSettingsL.Adress);
            Base.BaudRate.SetValue_n((int)allSettingsL.speed);
            Base.Address2.SetValue_n((int)allSettingsL.dop_adr);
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



            Base.CRC = allSettingsL.strCRC;


            Base.CurrentDtime = allSettingsL.CurrentDtime;
            Base.type_TC.SetValue_n((int)allSettingsL.type_TC);


            //Shema
            ShSettings.SelectedId.eHAS_Changed -= new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);
            // The SelectedId change handler was detached just before this call, so the scheme
            // switch below does not reset the drive timing defaults through
            // SelectedId_eHAS_Changed. Base.Unchanged runs only after every Base field has been
            // written.
            Base.Unchanged();

            ShSettings.UnSUbselectedId();

            // ShSettings.Unchanged clears the scheme, the graph, all 30 per-item error and change
            // entries and its own two flags before the new scheme is loaded; Update then re-raises
            // its bindings.
            ShSettings.Unchanged();
            ShSettings.Update();

            // SelectedId and Id both take the record's scheme number.
            ShSettings.SelectedId.SetValue_n((int)allSettingsL.SR);
            ShSettings.Id.SetValue_n((int)allSettingsL.SR);

            ShSettings.SelectShema.Unsubscribe();

            // For a nonzero number, onselectchL pushes that number's data.Shemas entry into
            // SelectShema. It does not unsubscribe on its own, so the Unsubscribe above and the
            // subscribe below bracket it. The sensor and coefficient writes that follow overwrite
            // the pushed entry with the record's values.
            ShSettings.onselectchL((int)allSettingsL.SR);


            for (int i = 0; i < 4; i++)
            {
                ShSettings.SelectShema.IKs[i].Max.SetValue_n(allSettingsL.Tmax[i]);
                ShSettings.SelectShema.IKs[i].Min.SetValue_n(allSettingsL.Tmin[i]);
                ShSettings.SelectShema.IKs[i].IsEnabled.SetValue_n((allSettingsL.sensT[i] == 1));
            }

            ShSettings.SelectShema.Ch.SetValue_n(allSettingsL.Vl_o);
            ShSettings.SelectShema.Cr.SetValue_n(allSettingsL.Vl_p);
            ShSettings.SelectShema.TC.SetValue_n(allSettingsL.Tzad);

            ShSettings.SelectShema.PIDcdif.SetValue_n(allSettingsL.Kdif);
            ShSettings.SelectShema.PIDcint.SetValue_n(allSettingsL.Kint);

            // Subscriptions come back only after every scheme value is set, and Update then
            // refreshes the scheme.
            ShSettings.SelectShema.subscribe();
            ShSettings.SUbselectedId();

            ShSettings.SelectShema.Update();



            // The graph stays unsubscribed while its basis and points are replaced.
            ShSettings.Graph.UnSubscribe();


            ShSettings.Graph.Basis.Tmin.SetValue_n(allSettingsL.Tnmin);
            ShSettings.Graph.Basis.T11.SetValue_n(allSettingsL.Tpmax);
            ShSettings.Graph.Basis.T21.SetValue_n(allSettingsL.Tomax);
            ShSettings.Graph.Basis.Tn.SetValue_n(allSettingsL.Tpb);


            // The recalc calls and the first SetLabel work from the new basis points; the loop
            // that follows writes the record's six points after them, so the record's values are
            // written last.
            ShSettings.Graph.recalcvalue1_n();
            ShSettings.Graph.recalcvalue2_n();
            ShSettings.Graph.SetLabel();


            for (int i = 0; i < 6; i++)
            {
                ShSettings.Graph.Values1[i + 1].SetValue_n(allSettingsL.Tpod[i]);
                ShSettings.Graph.Values2[i + 1].SetValue_n(allSettingsL.Tobr[i]);
                ShSettings.Graph.Temteraturel[i].SetValue_n(allSettingsL.Tnar[i]);
                ShSettings.Graph.temperature[i + 1] = allSettingsL.Tnar[i];
            }
            ShSettings.Graph.SetLabel();

            // ClearFlag drops any change state left by the reload before the graph is subscribed
            // again.
            ShSettings.Graph.ClearFlag();
            ShSettings.Graph.Subscribe();


            // The scheme handler is reattached only after the scheme and graph are fully loaded.
            ShSettings.SelectedId.eHAS_Changed += new EXTContent<int>.ContentChangedHandler(SelectedId_eHAS_Changed);


            ///economy


            economy.Emodes1.Teko.SetValue_n(allSettingsL.Teco1);
            economy.Emodes1.Heating.SetValue_n((int)allSettingsL.Pr1);
            economy.Emodes1.type_Eco.SetValue_n((int)allSettingsL.type_Eco1);
            economy.Emodes1.SetDays((int)allSettingsL.type_Eco1);

            economy.Emodes1.SetStart(allSettingsL.start_Eco1);
            economy.Emodes1.SetStop(allSettingsL.stop_Eco1);

            // Each economy mode is marked unchanged and error-free after loading, so a freshly
            // read record starts with no pending changes.
            economy.Emodes1.HasChanged = false;
            economy.Emodes1.HasError = false;



            economy.Emodes2.Teko.SetValue_n(allSettingsL.Teco2);
            economy.Emodes2.Heating.SetValue_n((int)allSettingsL.Pr2);
            economy.Emodes2.type_Eco.SetValue_n((int)allSettingsL.type_Eco2);
            economy.Emodes2.SetDays((int)allSettingsL.type_Eco2);
            economy.Emodes2.HasChanged = false;
            economy.Emodes2.HasError = false;




            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Ranges[i].TBegin = allSettingsL.start_Eco3[i];
                economy.Emodes3.Ranges[i].TEnd = allSettingsL.stop_Eco3[i];
                economy.Emodes3.Ranges[i].Teco.SetValue_n(allSettingsL.Teco3[i]);
                economy.Emodes3.Ranges[i].H.SetValue_n((int)allSettingsL.Pr3[i]);

            }

            // This is the same second pass as in FromLigth, using the _n variant: a range has a
            // value only when both its begin and its end are nonzero.
            for (int i = 0; i < 16; i++)
            {
                economy.Emodes3.Selected = economy.Emodes3.Ranges[i];

                if ((allSettingsL.start_Eco3[i] != 0) && (allSettingsL.stop_Eco3[i] != 0))
                {
                    economy.Emodes3.Ranges[i].SetItHasValue_and_event_n(true);

                }
                else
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
        /// The non-short-circuit | evaluates all three HasError properties; the result is true when
        /// any one block reports an error.
        /// </summary>
        protected override bool HasvalError()
        {
            return Base.HasError | ShSettings.HasError | economy.HasError;
        }

        /// <summary>
        /// Entry point for a buffered record. A buffer that is not an AllSettingsLOld throws
        /// InvalidCastException, and a null buffer passes the cast and then fails inside
        /// FromLigth_2.
        /// </summary>
        public override void FromLigthBuffer(AllSettingsBaseL buffer)
        {
            FromLigth_2((AllSettingsLOld)buffer);
        }

        /// <summary>
        /// Схема сменилась на другую: параметры привода - стандартные для отопления или ГВС (как у ТМ-710).
        /// </summary>
        protected override void SelectedId_eHAS_Changed(object sender, UEventPools.ElementEventArgs eventArgs)
        {
            ShemaB shema = ShSettings.SelectShema;
            // needupdate is a field. It is recomputed only when Prev differs from Num and becomes
            // true only if Prev was nonzero; otherwise it keeps its value from the last call. For
            // example, Prev 3 with Num 5 sets it true, while Prev 0 with Num 5 sets it false, so a
            // first selection keeps the loaded drive values.
            if (shema.Prev != shema.Num)
                needupdate = shema.Prev != 0;
            if (!needupdate)
                return;
            // contain0 picks the default set. True gives time_regul 120, time_short 2 and Tnch 1
            // with Max 30 plus the long name; false gives 10, 1 and Tnch 2 with Max 15 plus the
            // name dT1. time_long is 5 and Tnch.Min is 1 in both cases.
            bool sh0 = shema.contain0();
            Base.time_regul.Value = sh0 ? 120 : 10;
            Base.time_long.Value = 5;
            Base.time_short.Value = sh0 ? 2 : 1;
            Base.Tnch.Value = sh0 ? 1 : 2;
            Base.Tnch.Max = sh0 ? 30 : 15;
            Base.Tnch.Min = 1;
            Base.Tnch.Name = sh0 ? "Зона нечувствительности (Тнч)" : "dT1";
            // Validate runs after Max, Min and Name are set, so Tnch is checked against the new
            // range.
            Base.Tnch.Validate();
        }

        #endregion
    }
}
