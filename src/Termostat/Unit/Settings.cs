/*
 * Manages scheme settings. OnCreate builds a default scheme of four IK points and a Graphz, wires
 * their error and change events to this class, and loads the scheme list from Global. Selecting a
 * scheme id pushes the stored scheme into SelectShema while its subscriptions are paused. Edits to
 * a bound arrive in item_eHAS_Changed, which narrows the linked limits and records per-index flags
 * in sHASChanged. The HasCfgNChanged methods group changes by configuration block, and Unchanged
 * resets all of them.
 */
using Termostat.Common.DATA.Base;
using Termostat.Common.DATA;
using Termostat.ContentClasess;
using System;
using System.Collections.Generic;
using System.Linq;
using Termostat.Unit.Base;

namespace Termostat.Unit
{
    public class Settings : Termostat.Unit.Base.SettingsB
    {
        protected Graphz _Graph;
        public Graphz Graph
        {
            get { return _Graph; }
            set
            {
                _Graph = value;
                OnPropertyChanged(() => Graph);
            }
        }
        /// <summary>
        /// A change of the selected scheme counts as a change of every block, so it returns at
        /// once; otherwise enable flags and the graph state are combined with OR.
        /// </summary>
        public override bool HasCfg1Changed()
        {
            bool haschanged = false;
            if (SelectedId.HasChanged)
                return true;
            haschanged |= SelectShema.HasEnabledCh();
            haschanged |= Graph.HasChanged;
            return haschanged;
        }
        /// <summary>
        /// Same early return on a scheme change; this block covers the scheme's Tmax/Tmin and
        /// coefficient changes.
        /// </summary>
        public override bool HasCfg2Changed()
        {
            bool haschanged = false;
            if (SelectedId.HasChanged)
                return true;
            haschanged |= SelectShema.HasTMaxMinCh();
            haschanged |= SelectShema.HasCoefCh();
            return haschanged;
        }
        public bool HasCfg3Changed()
        {
            bool haschanged = false;
            if (SelectedId.HasChanged)
                return true;
            haschanged |= SelectShema.HasCoefdTCh();
            return haschanged;
        }
        public Settings() : base() { }
        protected override void OnCreate()
        {
            // Indexes are handed out from 0: SelectedId takes 0, then IK i gets Tmin 1+3i, Tmax
            // 2+3i and IsEnabled 3+3i, so the fourth IK uses 10, 11 and 12.
            indexarray = 0;
            // Both flag arrays hold 30 entries, indexes 0 to 29, shared by every content that
            // reports here.
            sHASError = new bool[30];
            sHASChanged = new bool[30];
            data = new Global();
            createdeafult();
            afterstart = true;
            SelectShema = new Shema();
            Id = new IntContent(0, "Схема", 30);
            SelectedId = new IntContent(1, "Схема", indexarray++);
            SelectedId.OnlyOneStep = true;
            SelectedId.eHAS_Error += SelectedId_eHAS_Error;
            SelectedId.eHAS_Changed += SelectedId_eHAS_Changed;

            // Each IK is filled from the default tables; its Header is built after Dpoint and Text
            // and before IsEnabled, which is named after it.
            for (int i = 0; i < 4; i++)
            {
                SelectShema.IKs[i] = new IK();
                var min = new FloatContent(defaultminvalue[i], "Tmin", "{0:#0}", indexarray++);
                var max = new FloatContent(defaultmaxvalue[i], "Tmax", "{0:#0}", indexarray++);
                min.eHAS_Error += item_eHAS_Error;
                min.eHAS_Changed += item_eHAS_Changed;
                max.eHAS_Error += item_eHAS_Error;
                max.eHAS_Changed += item_eHAS_Changed;
                SelectShema.IKs[i].Dpoint = i + 1;
                SelectShema.IKs[i].Text = defaultstrvalue[i];
                SelectShema.IKs[i].Min = min;
                SelectShema.IKs[i].Max = max;
                SelectShema.IKs[i].Header = SelectShema.IKs[i].CreatHeader();
                var isEnabled = new BoolContent(defaultboolvalue[i], "", SelectShema.IKs[i].Header, "", indexarray++);
                isEnabled.eHAS_Error += item_eHAS_Error;
                isEnabled.eHAS_Changed += item_eHAS_Changed;
                SelectShema.IKs[i].IsEnabled = isEnabled;
            }
            // tindex stays -1 until a scheme is selected, when it becomes 0 or 1.
            tindex = -1;
            ShemsCollections = data.ConvertTODlShemaDict();
            SelectedId.Value = ShemsCollections.Keys.First();
            _Graph = new Graphz();
            _Graph.eHAS_Changed += _Graph_eHAS_Changed;
            _Graph.eHAS_Error += _Graph_eHAS_Error;
            // SelectShema's own subscriptions are turned on only after all four IKs are in place.
            SelectShema.subscribe();
            SelectShema.eHAS_Changed += SelectShema_eHAS_Changed;
            SelectShema.eHAS_Error += SelectShema_eHAS_Error;
        }

        public override void Unchanged()
        {
            // Children are reset first, then all 30 flag pairs, then the backing fields are
            // cleared directly and both notifications raised explicitly.
            SelectShema.Unchanged();
            _Graph.Unchanged();
            for (int i = 0; i < sHASError.Length; i++)
            {
                sHASError[i] = false;
                sHASChanged[i] = false;
            }
            _HasError = false;
            _HasChanged = false;
            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }

        protected override void onselectch(int value, int prev)
        {
            // Id 0 loads nothing, but the SelectedId notification below is still raised.
            if (value != 0)
            {
                // Subscriptions are dropped while data.Shemas[value] is pushed with the previous
                // id and refreshed, and restored afterwards.
                SelectShema.Unsubscribe();
                SelectShema.Push(data.Shemas[value], prev);
                var j = SelectShema.Num;
                // Scheme numbers 1 through 8 give tindex 0; any other number, such as 10, gives 1.
                if (j >= 1 && j <= 8) tindex = 0;
                else tindex = 1;
                if (afterstart)
                {
                    afterstart = false;
                }
                OnPropertyChanged(() => SelectShema);
                SelectShema.Update();
                SelectShema.subscribe();
            }
            OnPropertyChanged(() => SelectedId);
        }
        /// <summary>
        /// Loads a scheme like onselectch, but casts it to DShemaB, passes no previous id, keeps
        /// subscriptions active and raises no SelectedId notification.
        /// </summary>
        public override void onselectchL(int value)
        {
            if (value != 0)
            {
                SelectShema.Push((DShemaB)data.Shemas[value]);
                var j = SelectShema.Num;
                if (j >= 1 && j <= 8) tindex = 0;
                else tindex = 1;
                OnPropertyChanged(() => SelectShema);
                SelectShema.Update();
            }
        }
        protected override void item_eHAS_Changed(object sender, UEventPools.ElementEventArgs eventArgs)
        {
            try
            {
                IEXTContent ecore = (IEXTContent)sender;
                #region Временная логика Обработки
                // Cases 1, 2, 4, 5, 7, 8, 10 and 11 match the Tmin and Tmax indexes that OnCreate
                // gives the four IKs. An edited Tmin becomes the lower limit of the related Max,
                // and an edited Tmax the upper limit of the related Min, each followed by
                // Validate.
                switch (ecore.indexarray_2)
                {
                    #region Смена местами контрольных DT RTS
                    case 1:
                        // When contain0 is true the first pair is always linked; otherwise it is
                        // linked only if Num is not 10 and the value is not below TC.Value. With
                        // Num 3 and TC 20, a value of 25 is linked and 15 is skipped.
                        if (!SelectShema.contain0())
                        {
                            if (SelectShema.Num != 10)
                            {
                                if (!(((FloatContent)ecore).Value < SelectShema.TC.Value))
                                {
                                    SelectShema.d1.Max.Min = ((FloatContent)ecore).Value;
                                    SelectShema.d1.Max.Validate();
                                }
                            }
                        }
                        else
                        {
                            SelectShema.d1.Max.Min = ((FloatContent)ecore).Value;
                            SelectShema.d1.Max.Validate();
                        }
                        break;
                    case 2:
                        if (!SelectShema.contain0())
                        {
                            if (SelectShema.Num != 10)
                            {
                                if (!(((FloatContent)ecore).Value < SelectShema.TC.Value))
                                {
                                    SelectShema.d1.Min.Max = ((FloatContent)ecore).Value;
                                    SelectShema.d1.Min.Validate();
                                }
                            }
                        }
                        else
                        {
                            SelectShema.d1.Min.Max = ((FloatContent)ecore).Value;
                            SelectShema.d1.Min.Validate();
                        }
                        break;
                    //Это Т1
                    case 4:
                        // The second pair reverses the first: it is linked unconditionally when
                        // contain0 is true, otherwise only for scheme 10 with a value not below
                        // TC.Value.
                        if (SelectShema.contain0())
                        {
                            SelectShema.d2.Max.Min = ((FloatContent)ecore).Value;
                            SelectShema.d2.Max.Validate();
                        }
                        else
                        {
                            if (SelectShema.Num==10)
                            {
                                if (!(((FloatContent)ecore).Value < SelectShema.TC.Value))
                                {
                                    SelectShema.d2.Max.Min = ((FloatContent)ecore).Value;
                                    SelectShema.d2.Max.Validate();
                                }
                            }
                        }
                        break;
                    //Это Т2
                    case 5:
                        if (SelectShema.contain0())
                        {
                            SelectShema.d2.Min.Max = ((FloatContent)ecore).Value;
                            SelectShema.d2.Min.Validate();
                        }
                        else
                        {
                            if (SelectShema.Num==10)
                            {
                                if (!(((FloatContent)ecore).Value < SelectShema.TC.Value))
                                {
                                    SelectShema.d2.Min.Max = ((FloatContent)ecore).Value;
                                    SelectShema.d2.Min.Validate();
                                }
                            }
                        }
                        break;
                    case 7://ТН
                        SelectShema.d3.Max.Min = ((FloatContent)ecore).Value;
                        SelectShema.d3.Max.Validate();
                        // With contain0 true, the third IK's Tmin also becomes the lower limit of
                        // TC.
                        if (SelectShema.contain0())
                        {
                            SelectShema.TC.Min = ((FloatContent)ecore).Value;
                            SelectShema.TC.Validate();
                        }
                        break;
                    case 8:
                        SelectShema.d3.Min.Max = ((FloatContent)ecore).Value;
                        SelectShema.d3.Min.Validate();
                        break;
                    case 10:
                        SelectShema.d4.Max.Min = ((FloatContent)ecore).Value;
                        SelectShema.d4.Max.Validate();
                        break;
                    case 11:
                        SelectShema.d4.Min.Max = ((FloatContent)ecore).Value;
                        SelectShema.d4.Min.Validate();
                        break;
                        #endregion
                }
                // The flag is stored at the content's own index; if a cast, lookup or index fails,
                // the catch skips the rest of the step, but HasChanged is still recomputed below.
                sHASChanged[ecore.indexarray_2] = UEventPools.ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
                #endregion
            }
            catch (Exception) { }
            HasChanged = isitchanged();
        }
        protected Dictionary<int, DlShema> _ShemsCollections;
        public Dictionary<int, DlShema> ShemsCollections
        {
            get { return _ShemsCollections; }
            set
            {
                _ShemsCollections = value;
                OnPropertyChanged(() => ShemsCollections);
            }
        }
        protected override void ClearHistory()
        {
            SelectShema.TruncateHistory();
        }
        protected Shema _SelectShema;
        public Shema SelectShema
        {
            get { return _SelectShema; }
            set { _SelectShema = value; OnPropertyChanged(() => SelectShema); }
        }
        /// <summary>
        /// Raises notifications for Graph and SelectShema before the scheme refreshes its contents.
        /// </summary>
        public override void Update()
        {
            OnPropertyChanged(() => Graph);
            OnPropertyChanged(() => SelectShema);
            SelectShema.Update();
        }
    }
}
