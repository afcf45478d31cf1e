/*
 * Holds the editable settings of one scheme unit in a nine-slot `values` array: two coefficients
 * with a 0–100 range, two PID coefficients, a temperature setpoint `TC`, a two-state selector
 * labelled Тип НСХ, and three temperature offsets. `OnCreate` builds the slots from the
 * `defaultvalue` dictionary and `subscribe` attaches change and error handlers to them. Each
 * `Push` loads a DShema template, resets coefficients through `setDefaultvalue`, and sets the four
 * IK ranges `d1`–`d4` and `TC` for either the `contain0` (heating) or the other (hot water)
 * family. The connection type read from `AppContext` picks the PID defaults and format and the
 * `d3` upper limits. `Unchanged`, `TruncateHistory` and `Update` clear edit state, trim history
 * and re-raise bindings.
 */
using System.Collections.Generic;

using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.Common.DATA.Base;
using Termostat.TreeBuilder;
using Termostat.Unit.Base;
using Termostat.units;

using Unversal.Interfaces;


namespace Termostat.Unit
{

    /// <summary>
    /// Adds the three offset slots and their visibility flags to ShemaB; some slot indices come
    /// from base constants (`_Vl_p_`, `_Vl_o_`, `_Kdif_`, `_Kint_`, `_TC_`), the rest are defined
    /// here or written as the literal 4.
    /// </summary>
    public class Shema : ShemaB
    {
        /// <summary>
        /// Length of `values`, `HASChanged` and `HASError`; the loops in `HasItCorrectorChenged`
        /// and `Unchanged` run over indices 0 to 8, so every slot must be filled by `OnCreate`
        /// before they run.
        /// </summary>
        protected const int count = 9;

        #region dt

        /// <summary>
        /// Slot indices of the three offsets; `HasCoefCh` and `HasCoefdTCh` split the slots into
        /// two groups by exactly these indices.
        /// </summary>
        protected const int _dTnv_ = 6;
        protected const int _dTpm_ = 7;
        protected const int _dTp_ = 8;
        #endregion
        #region dT

        /// <summary>
        /// Backing fields of the visibility flags; the properties below raise change notifications
        /// for them.
        /// </summary>
        private bool _HasdTnv = false;
        private bool _HasdTpm = false;
        private bool _HasdTp = false;
        #endregion

        /// <summary>
        /// The setter notifies on every assignment, even when the new value equals the old one, so
        /// bound views refresh each time `Push` copies the flags.
        /// </summary>
        public bool HasdTnv
        {
            get { return _HasdTnv; }
            set
            {
                _HasdTnv = value;
                OnPropertyChanged(() => HasdTnv);
            }
        }
        public bool HasdTpm
        {
            get { return _HasdTpm; }
            set
            {
                _HasdTpm = value;
                OnPropertyChanged(() => HasdTpm);
            }
        }
        /// <summary>
        /// In this class the flag comes from a switch on `Buider.TREECode`: only codes 46082, 1026
        /// and -3 take a true or copied value, and any other code forces false.
        /// </summary>
        public bool HasdTp
        {
            get { return _HasdTp; }
            set
            {
                _HasdTp = value;
                OnPropertyChanged(() => HasdTp);
            }
        }
        /// <summary>
        /// Needs `defaultvalue` already created; `Dictionary.Add` throws on a repeated key, so a
        /// second call on the same dictionary fails. `_dTp_` gets no entry, so nothing may read
        /// `defaultvalue[_dTp_]`.
        /// </summary>
        protected override void createdefaul()
        {

            defaultvalue.Add(_Vl_p_, 0);
            defaultvalue.Add(_Vl_o_, 0);
            defaultvalue.Add(_Kdif_, 0.2f);
            defaultvalue.Add(_Kint_, 0.5f);
            defaultvalue.Add(_TC_, 20);
            #region dT
            defaultvalue.Add(_dTnv_, 0f);
            defaultvalue.Add(_dTpm_, 0f);

            #endregion
        }

        /// <summary>
        /// Order matters here: `defaultvalue` must exist before `createdefaul`, and `createdefaul`
        /// must run before any slot below reads `defaultvalue`, or the indexer throws
        /// `KeyNotFoundException`.
        /// </summary>
        protected override void OnCreate()
        {
            Num = 1;
            IKs = new IK[4];
            HASChanged = new bool[count];
            HASError = new bool[count];
            defaultvalue = new Dictionary<int, float>();
            createdefaul();
            Text = "";
            ToolTipText = "1";
            isitHeating = true;
            HasGraph = true;
            HasCorector = true;
            HasdTnv = true;
            HasdTpm = true;
            HasTC = true;
            // Same tree-code rule as in both `Push` overloads; outside the three listed codes the
            // regulation-accuracy slot is hidden.
            switch (Buider.TREECode)
            {
                case 46082:
                case 1026:
                case -3:
                    HasdTp = true;
                    break;
                default:
                    HasdTp = false;
                    break;
            }

            // Slots are indexed by the constants, not filled in order; each index from 0 to 8 gets
            // one object below.
            values = new ContentClasess.IEXTContent[count];

            values[_Vl_p_] = new ContentClasess.FloatContent(defaultvalue[_Vl_p_], "Кпм", 0, 100, "{0:#0}", _Vl_p_);

            values[_Vl_o_] = new ContentClasess.FloatContent(defaultvalue[_Vl_o_], "К21", 0, 100, "{0:#0}", _Vl_o_);
            // PID defaults and format: 0.2 and 0.5 with one decimal, replaced by 0.5 and 0.1 with
            // two decimals for the three `_24` connection types. The range stays 0–10 either way,
            // and `setDefaultvalue` repeats the same choice.
            float pid1 = 0.2f;
            float pid2 = 0.5f;
            string preid = "{0:#0.0}";
            float min = 0;
            float maxpid1 = 10;
            float maxpid2 = 10;
            if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                )
            {
                pid1 = 0.5f;
                pid2 = 0.1f;
                preid = "{0:#0.00}";
                min = 0;
                maxpid1 = 10;
                maxpid2 = 10;
            }
            // These two slots take `pid1` and `pid2` directly, so the `_Kdif_` and `_Kint_`
            // entries in `defaultvalue` are not used here.
            values[_Kdif_] = new ContentClasess.FloatContent(pid1, "K диф", min, maxpid1, preid, _Kdif_);
            values[_Kint_] = new ContentClasess.FloatContent(pid2, "K прп", min, maxpid2, preid, _Kint_);
            #region dT

            // Offsets are limited to -15..15 and displayed without decimals; both start from the 0
            // stored by `createdefaul`.
            values[_dTnv_] = new ContentClasess.FloatContent(defaultvalue[_dTnv_], "dТнв", -15, 15, "{0:#0}", _dTnv_);
            values[_dTpm_] = new ContentClasess.FloatContent(defaultvalue[_dTpm_], "dТпм", -15, 15, "{0:#0}", _dTpm_);
            #endregion

            // Slot 4 is a 0..1 integer stepped one unit at a time; the text shown for its current
            // and preview values comes from `StrGetVal` and `StrGetPreVal`.
            values[4] = new ContentClasess.IntContent(0, "Тип НСХ", 4);
            ((ContentClasess.IntContent)values[4]).Max = 1;
            ((ContentClasess.IntContent)values[4]).Min = 0;
            ((ContentClasess.IntContent)values[4]).OnlyOneStep = true;
            ((ContentClasess.IntContent)values[4]).FunctionStrGetVal = StrGetVal;
            ((ContentClasess.IntContent)values[4]).FunctionStrGetPreVal = StrGetPreVal;

            // When `IKs[2]` is set, the setpoint range follows `d3`'s current Min and Max values;
            // otherwise it falls back to 0–70.
            if (IKs[2] != null)
            {
                values[_TC_] = new ContentClasess.FloatContent(defaultvalue[_TC_], "Tкомфорта", d3.Min.Value, d3.Max.Value, "{0:#0}"
                    , _TC_);
            }
            else
            {
                values[_TC_] = new ContentClasess.FloatContent(defaultvalue[_TC_], "Tкомфорта", 0, 70, "{0:#0}"
                    , _TC_);
            }

            // Параметр "Точность регулирования"
            values[_dTp_] = new ContentClasess.IntContent(0, "∆Тр", -5, 5, _dTp_);
            ((ContentClasess.IntContent)values[_dTp_]).OnlyOneStep = true;
        }

        /// <summary>
        /// Calls `Unsubscribe` first because `+=` on an event adds a handler again even if it is
        /// already attached, so repeated calls would otherwise fire each handler several times.
        /// `TC` receives both this class's handler and the base `ShemaB_eHAS_Changed` handler.
        /// </summary>
        public override void subscribe()
        {
            Unsubscribe();

            ((ContentClasess.FloatContent)values[_Vl_p_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.FloatContent)values[_Vl_o_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.FloatContent)values[_Kdif_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.FloatContent)values[_Kint_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.FloatContent)values[_TC_]).eHAS_Changed += Shema_eHAS_Changed;
            #region dT
            ((ContentClasess.FloatContent)values[_dTnv_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.FloatContent)values[_dTpm_]).eHAS_Changed += Shema_eHAS_Changed;

            #endregion

            ((ContentClasess.FloatContent)values[_Vl_p_]).eHAS_Error += Shema_eHAS_Error;
            ((ContentClasess.FloatContent)values[_Vl_o_]).eHAS_Error += Shema_eHAS_Error;
            ((ContentClasess.FloatContent)values[_Kdif_]).eHAS_Error += Shema_eHAS_Error;
            ((ContentClasess.FloatContent)values[_Kint_]).eHAS_Error += Shema_eHAS_Error;
            ((ContentClasess.FloatContent)values[_TC_]).eHAS_Error += Shema_eHAS_Error;
            #region dT
            ((ContentClasess.FloatContent)values[_dTnv_]).eHAS_Error += Shema_eHAS_Error;
            ((ContentClasess.FloatContent)values[_dTpm_]).eHAS_Error += Shema_eHAS_Error;

            #endregion

            ((ContentClasess.FloatContent)values[_TC_]).eHAS_Changed += ShemaB_eHAS_Changed;
            // Параметр "Точность регулирования"
            ((ContentClasess.IntContent)values[_dTp_]).eHAS_Changed += Shema_eHAS_Changed;
            ((ContentClasess.IntContent)values[_dTp_]).eHAS_Error += Shema_eHAS_Error;
        }

        /// <summary>
        /// ORs `HasChanged` over all nine slots, so one changed slot makes the result true; a null
        /// slot would throw before the loop ends.
        /// </summary>
        public bool HasItCorrectorChenged()
        {
            bool _haschanged = false;

            for (int i = 0; i < count; i++)
                _haschanged |= values[i].HasChanged;

            return _haschanged;
        }
        /// <summary>
        /// Clears per-slot change and error state, then the IK limits and enable flags, then the
        /// aggregate flags, and raises notifications so bound views drop their change and error
        /// marks.
        /// </summary>
        public override void Unchanged()
        {
            for (int i = 0; i < count; i++)
            {
                values[i].Unchanged();
                HASError[i] = false;
                HASChanged[i] = false;
            }
            // Assumes all four `IKs` entries are non-null; an empty entry throws
            // `NullReferenceException` here.
            for (int i = 0; i < 4; i++)
            {
                IKs[i].Max.Unchanged();
                IKs[i].Min.Unchanged();
                IKs[i].IsEnabled.Unchanged();
            }
            // For each `d1`–`d4`, the property notification is raised before that object's own
            // `Update`.
            OnPropertyChanged(() => d1);
            d1.Update();
            OnPropertyChanged(() => d2);
            d2.Update();
            OnPropertyChanged(() => d3);
            d3.Update();
            OnPropertyChanged(() => d4);
            d4.Update();
            // The backing fields are written directly, so the two notifications below are raised
            // explicitly to tell bound views.
            _HasError = false;
            _HasChanged = false;
            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }

        /// <summary>
        /// Detaches every handler that `subscribe` attaches. Removing a handler that was never
        /// attached does nothing; each removal sits in its own empty catch, so a null `values`
        /// array, a null slot or a failed cast skips only that one step.
        /// </summary>
        public override void Unsubscribe()
        {
            // `TC` carries two handlers, so both `ShemaB_eHAS_Changed` here and
            // `Shema_eHAS_Changed` further down must be removed.
            try
            {
                ((ContentClasess.FloatContent)values[_TC_]).eHAS_Changed -= ShemaB_eHAS_Changed;
            }
            catch { }

            try
            {
                ((ContentClasess.FloatContent)values[_Vl_p_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Vl_o_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Kdif_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Kint_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_TC_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }

            try
            {
                ((ContentClasess.FloatContent)values[_Vl_p_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Vl_o_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Kdif_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_Kint_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((ContentClasess.FloatContent)values[_TC_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            #region dT
            try
            {
                ((ContentClasess.FloatContent)values[_dTnv_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }

            #endregion

            #region dT
            try
            {
                ((ContentClasess.FloatContent)values[_dTnv_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            #endregion
            #region dT
            try
            {
                ((ContentClasess.FloatContent)values[_dTpm_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            #endregion
            #region dT
            try
            {
                ((ContentClasess.FloatContent)values[_dTpm_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            #endregion
            // Точность регулирования
            try
            {
                ((ContentClasess.IntContent)values[_dTp_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((ContentClasess.IntContent)values[_dTp_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
        }
        /// <summary>
        /// Reports changes outside the offset group. Example: if only `dTnv` changed, this returns
        /// false while `HasCoefdTCh` returns true; if only `TC` changed, the reverse.
        /// </summary>
        public override bool HasCoefCh()
        {
            bool haschanged = false;

            foreach (var item in values)
            {
                // Uses the index stored in each slot (`indexarray_2`), not its position in the
                // array.
                if ((item.indexarray_2 != _dTnv_) && (item.indexarray_2 != _dTpm_) && (item.indexarray_2 != _dTp_))
                {
                    haschanged |= item.HasChanged;

                }
            }

            return haschanged;
        }

        /// <summary>
        /// Complement of `HasCoefCh`: ORs `HasChanged` only over the `_dTnv_`, `_dTpm_` and `_dTp_`
        /// slots.
        /// </summary>
        public bool HasCoefdTCh()

        {
            bool haschanged = false;

            foreach (var item in values)
            {
                if ((item.indexarray_2 == _dTnv_) || (item.indexarray_2 == _dTpm_) || (item.indexarray_2 == _dTp_))
                {
                    haschanged |= item.HasChanged;

                }
            }

            return haschanged;
        }
        #region dT

        /// <summary>
        /// Typed view of the `_dTnv_` slot. The setter replaces the slot object, but handlers
        /// attached by `subscribe` stay on the old object until `subscribe` runs again.
        /// </summary>
        public ContentClasess.FloatContent dTnv
        {
            get
            {
                return (ContentClasess.FloatContent)values[_dTnv_];
            }
            set
            {
                values[_dTnv_] = value;
                OnPropertyChanged(() => dTnv);
            }
        }
        public ContentClasess.FloatContent dTpm
        {
            get
            {
                return (ContentClasess.FloatContent)values[_dTpm_];
            }
            set
            {
                values[_dTpm_] = value;
                OnPropertyChanged(() => dTpm);
            }
        }
        #endregion
        /// <summary>
        /// Typed view of the `_dTp_` slot; the cast fails if the slot holds anything other than an
        /// `IntContent`.
        /// </summary>
        public ContentClasess.IntContent dTp
        {
            get
            {
                return (ContentClasess.IntContent)values[_dTp_];
            }
            set
            {
                values[_dTp_] = value;
                OnPropertyChanged(() => dTp);
            }
        }
        /// <summary>
        /// Resets the two 0–100 coefficients to their dictionary defaults and the PID pair to the
        /// same connection-dependent values and format that `OnCreate` uses.
        /// </summary>
        protected override void setDefaultvalue()
        {
            Cr.SetValue_n(defaultvalue[_Vl_p_]);
            Ch.SetValue_n(defaultvalue[_Vl_o_]);
            // For the `_24` connection types the values 0.5 and 0.1 are written directly instead
            // of being read from `defaultvalue`.
            if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                )
            {
                string preid = "{0:#0.00}";
                PIDcdif.SetValue_n(0.5f);
                PIDcint.SetValue_n(0.1f);
                PIDcdif.Format = preid;
                PIDcint.Format = preid;
            }
            else
            {
                PIDcdif.SetValue_n(defaultvalue[_Kdif_]);
                PIDcint.SetValue_n(defaultvalue[_Kint_]);
                string preid = "{0:#0.0}";
                PIDcdif.Format = preid;
                PIDcint.Format = preid;

            }
        }
        /// <summary>
        /// Loads a DShema template while remembering the previous scheme number. If the old and new
        /// numbers are in the same family, the IK texts and enable flags are copied but the current
        /// limits are kept. Otherwise the family's default ranges and limits are applied.
        /// </summary>
        public void Push(DShema Copy, int prevnum)
        {
            Num = Copy.num;
            Prev = prevnum;
            Text = Copy.Text;
            ToolTipText = Copy.ToolTipText;

            isitHeating = Copy.isitHeating;
            HasGraph = Copy.HasGraph;
            HasCorector = Copy.HasCorector;
            HasPID = Copy.HasPID;
            HasCr = Copy.HasCr;
            HasCh = Copy.HasCh;
            HasTC = Copy.HasTC;
            #region dT
            HasdTnv = Copy.HasdTnv;
            HasdTpm = Copy.HasdTpm;
            #endregion
            // Same tree-code rule as in `OnCreate`: outside the three codes the template's
            // `HasdTp` value is ignored.
            switch (Buider.TREECode)
            {
                case 46082:
                case 1026:
                case -3:
                    HasdTp = Copy.HasdTp;
                    break;
                default:
                    HasdTp = false;
                    break;

            }
            // Coefficients are reset before the range logic, so every push starts from the default
            // PID values whichever branch follows.
            setDefaultvalue();
            // The family test is true when both numbers pass `contain0`, or both pass `contain1`;
            // a switch between families, or a number outside both, falls to the else branch.
            if ((contain0(Num) && contain0(prevnum))
                || (contain1(Num) && contain1(prevnum)))
            {
                // The four-argument `CopyValues` passes no range, unlike the else branch.
                // `Copy.IKs` is read at indices 1 to 4, so the template needs at least five
                // entries.
                d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled);
                d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled);
                d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled);
                d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled);

                // Only the `contain1` family recomputes `TC` here; for `contain0`, `TC` keeps its
                // earlier value.
                if (contain1(Num))
                {
                    // Number 10 ties the setpoint to `d2`, every other number ties it to `d1`.
                    if (Num == 10)
                    {
                        // Setpoint is 85 % of the range maximum, rounded, but never below the
                        // range minimum. Example: Max 80 and Min 30 give 68; Max 40 and Min 35
                        // give 34, which is raised to 35.
                        float val = (float)System.Math.Round(d2.Max.Value * 0.85f, 0);
                        if (val < d2.Min.Value)
                            val = d2.Min.Value;
                        TC.SetValue_n(val);
                        // These limits pin the range around the setpoint: its maximum cannot drop
                        // below `TC` and its minimum cannot rise above it; `Validate` then
                        // re-checks both against the new limits.
                        d2.Max.Min = TC.Value;
                        d2.Min.Max = TC.Value;
                        d2.Max.Validate();
                        d2.Min.Validate();
                    }
                    else
                    {
                        float val = (float)System.Math.Round(d1.Max.Value * 0.85f, 0);
                        if (val < d1.Min.Value)
                            val = d1.Min.Value;
                        TC.SetValue_n(val);
                        d1.Max.Min = TC.Value;
                        d1.Min.Max = TC.Value;
                        d1.Max.Validate();
                        d1.Min.Validate();
                    }
                }
            }
            else
            {
                // Отопление
                if (contain0(Num))
                {
                    // Heating family: `TC` is the comfort temperature. The four ranges get the
                    // fixed pairs 30/95, 20/70, 15/30 and -30/10 as well as the template texts.
                    TC.Name = "Т Комфорта";
                    d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 30, 95);
                    d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 20, 70);
                    d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 15, 30);
                    d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, -30, 10);

                    // Allowed limits for each range's Min and Max fields; `d3` and `d4` allow
                    // negative values, `d1` and `d2` start at 0.
                    d1.Min.Min = 0;
                    d2.Min.Min = 0;
                    d3.Min.Min = -10;
                    d4.Min.Min = -60;

                    d1.Min.Max = 150;
                    d2.Min.Max = 150;

                    // For the `_24` connection types, `d3`'s upper limit is 150 instead of 50, and
                    // the same rule is repeated for `d3.Max`.
                    if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                                    AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                                    AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                                    )
                        d3.Min.Max = 150f;
                    else
                        d3.Min.Max = 50f;
                    d4.Min.Max = 50;

                    d1.Max.Min = 0;
                    d2.Max.Min = 0;
                    d3.Max.Min = -10;
                    d4.Max.Min = -60;

                    d1.Max.Max = 150;
                    d2.Max.Max = 150;
                    if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                                    AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                                    AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                                    )
                        d3.Max.Max = 150f;
                    else
                        d3.Max.Max = 50f;

                    d4.Max.Max = 50;

                    // `TC` is bounded from `d3`'s current minimum up to 30, then set to its
                    // default of 20 and re-checked.
                    TC.Min = d3.Min.Value;
                    TC.Max = 30;
                    TC.SetValue_n(defaultvalue[_TC_]);
                    TC.Validate();
                }
                else
                {
                    // Hot-water family: `TC` is the hot-water temperature. The ranges get 40/70,
                    // 40/70, 30/95 and 20/70, with `d1` and `d2` limited to 30–80.
                    TC.Name = "Т ГВС";
                    d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 40, 70);
                    d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 40, 70);
                    d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 30, 95);
                    d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, 20, 70);


                    d1.Min.Min = 30;
                    d2.Min.Min = 30;
                    d3.Min.Min = 0;
                    d4.Min.Min = 0;

                    d1.Min.Max = 80;
                    d2.Min.Max = 80;
                    d3.Min.Max = 150;
                    d4.Min.Max = 150;

                    d1.Max.Min = 30;
                    d2.Max.Min = 30;
                    d3.Max.Min = 0;
                    d4.Max.Min = 0;

                    d1.Max.Max = 80;
                    d2.Max.Max = 80;
                    d3.Max.Max = 150;
                    d4.Max.Max = 150;

                    // As in the same-family branch, number 10 uses `d2` and other numbers use
                    // `d1`. Here `TC`'s own bounds are also set to that range's Min and Max before
                    // the 85 % value is applied.
                    if (Num == 10)
                    {

                        TC.Min = d2.Min.Value;
                        TC.Max = d2.Max.Value;
                        float val = (float)System.Math.Round(d2.Max.Value * 0.85f, 0);
                        if (val < d2.Min.Value)
                            val = d2.Min.Value;
                        TC.SetValue_n(val);
                        d2.Max.Min = TC.Value;
                        d2.Min.Max = TC.Value;
                        d2.Max.Validate();
                        d2.Min.Validate();
                    }
                    else
                    {
                        TC.Min = d1.Min.Value;
                        TC.Max = d1.Max.Value;
                        float val = (float)System.Math.Round(d1.Max.Value * 0.85f, 0);
                        if (val < d1.Min.Value)
                            val = d1.Min.Value;
                        TC.SetValue_n(val);
                        TC.Min = d1.Min.Value;
                        TC.Max = d1.Max.Value;
                        d1.Max.Min = TC.Value;
                        d1.Min.Max = TC.Value;
                        d1.Max.Validate();
                        d1.Min.Validate();
                    }
                    // Final check of `TC` after its bounds and value have been set above.
                    TC.Validate();
                }
            }
        }

        /// <summary>
        /// Base-class overload with no previous number: `Prev` is set to the new number and the
        /// full family defaults are always applied, with no same-family shortcut.
        /// </summary>
        public override void Push(DShemaB Copy)
        {
            Num = Copy.num;
            Prev = Copy.num;
            Text = Copy.Text;
            ToolTipText = Copy.ToolTipText;

            isitHeating = Copy.isitHeating;
            HasGraph = Copy.HasGraph;
            HasCorector = Copy.HasCorector;
            HasPID = Copy.HasPID;
            HasCr = Copy.HasCr;
            HasCh = Copy.HasCh;
            HasTC = Copy.HasTC;
            #region dT
            // `as` yields null when `Copy` is not a DShema, so the property read throws; this
            // overload needs a DShema at run time.
            HasdTnv = (Copy as DShema).HasdTnv;
            HasdTpm = (Copy as DShema).HasdTpm;
            #endregion
            switch (Buider.TREECode)
            {
                case 46082:
                case 1026:
                case -3:
                    HasdTp = (Copy as DShema).HasdTp;
                    break;
                default:
                    HasdTp = false;
                    break;

            }

            // Coefficients are reset first, the same as in the other `Push`.
            setDefaultvalue();
            // Отопление
            if (contain0(Num))
            {
                TC.Name = "Т Комфорта";
                d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 30, 95);
                d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 20, 70);
                d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 15, 30);
                d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, -30, 10);

                // Heating setpoint gets its default of 20 before the limits are set; `TC.Validate`
                // at the end of this block checks it against the range `d3` minimum to 30.
                TC.SetValue_n(defaultvalue[_TC_]);

                d1.Min.Min = 0;
                d2.Min.Min = 0;
                d3.Min.Min = -10;
                d4.Min.Min = -60;

                d1.Min.Max = 150;
                d2.Min.Max = 150;
                if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                                )
                    d3.Min.Max = 150f;
                else
                    d3.Min.Max = 50f;
                d4.Min.Max = 50;

                d1.Max.Min = 0;
                d2.Max.Min = 0;
                d3.Max.Min = -10;
                d4.Max.Min = -60;

                d1.Max.Max = 150;
                d2.Max.Max = 150;
                if (AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.File710_24 ||
                                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.Dev710_24 ||
                                AppContext.Instance.CT == Termostat.Common.Interfaces.ConnectionType.noConnect_24
                                )
                    d3.Max.Max = 150f;
                else
                    d3.Max.Max = 50f;
                d4.Max.Max = 50;

                TC.Min = d3.Min.Value;
                TC.Max = 30;
                TC.Validate();
            }
            else
            {
                // Hot-water branch without the 85 % rule: `TC` is fixed at 60 with the range
                // `d3`'s current minimum to 70.
                TC.Name = "Т ГВС";
                d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 40, 70);
                d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 40, 70);
                d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 30, 95);
                d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, 20, 70);

                TC.SetValue_n(60);

                d1.Min.Min = 30;
                d2.Min.Min = 30;
                d3.Min.Min = 0;
                d4.Min.Min = 0;

                d1.Min.Max = 80;
                d2.Min.Max = 80;
                d3.Min.Max = 150;
                d4.Min.Max = 150;

                d1.Max.Min = 30;
                d2.Max.Min = 30;
                d3.Max.Min = 0;
                d4.Max.Min = 0;

                d1.Max.Max = 80;
                d2.Max.Max = 80;
                d3.Max.Max = 150;
                d4.Max.Max = 150;

                TC.Min = d3.Min.Value;
                TC.Max = 70;
                TC.Validate();
            }
        }
        /// <summary>
        /// Trims edit history on the coefficients, the two float offsets and the four IK limit
        /// pairs, and returns true on every path that does not throw.
        /// </summary>
        public override bool TruncateHistory()
        {
            Cr.TruncateHistory();
            Ch.TruncateHistory();
            PIDcdif.TruncateHistory();
            PIDcint.TruncateHistory();
            #region dT
            dTnv.TruncateHistory();
            dTpm.TruncateHistory();
            #endregion

            // Assumes all four `IKs` entries are non-null, as `Unchanged` does.
            for (int i = 0; i < 4; i++)
            {
                IKs[i].Max.TruncateHistory();
                IKs[i].Min.TruncateHistory();

            }
            return true;
        }
        /// <summary>
        /// Re-raises notifications for every bound flag and value slot and refreshes `d1`–`d4`, so
        /// views re-read state after a `Push` or reset; each `d` is notified before its own
        /// `Update` runs.
        /// </summary>
        public override void Update()
        {

            OnPropertyChanged(() => isitHeating);
            OnPropertyChanged(() => ToolTipText);
            OnPropertyChanged(() => HasCorector);
            OnPropertyChanged(() => HasGraph);
            OnPropertyChanged(() => NeedShowRightPanel);
            OnPropertyChanged(() => HasPID);
            OnPropertyChanged(() => HasCr);
            OnPropertyChanged(() => HasCh);
            OnPropertyChanged(() => d1);
            d1.Update();
            OnPropertyChanged(() => d2);
            d2.Update();
            OnPropertyChanged(() => d3);
            d3.Update();
            OnPropertyChanged(() => d4);
            d4.Update();

            OnPropertyChanged(() => Cr);
            OnPropertyChanged(() => Ch);
            OnPropertyChanged(() => PIDcint);
            OnPropertyChanged(() => PIDcdif);
            OnPropertyChanged(() => TC);
            #region dT
            OnPropertyChanged(() => dTnv);
            OnPropertyChanged(() => dTpm);
            #endregion
            // Точность регулирования
            OnPropertyChanged(() => dTp);

        }

    }
}
