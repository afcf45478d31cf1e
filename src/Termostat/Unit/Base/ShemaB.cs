/*
 * Holds one control scheme's editable settings: four coefficients, a sensor-type selector and a
 * target temperature, kept in a `values` array with one slot per index constant. It also holds
 * four IK limit sets, exposed as d1..d4 over `IKs`. The constructor builds the contents through
 * OnCreate; subscribe then wires every float content's change and error events into the per-slot
 * flag arrays, which are folded into HasChanged and HasError. Push loads a DShemaB and picks bound
 * ranges by which group the scheme number falls into, r0 (1..8) or r1 (9..11). Unchanged, Update
 * and TruncateHistory walk IKs[0..3], so all four must be assigned first.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Termostat.ContentClasess;
using Termostat.Common;
using UEventPools;
using System.Collections.Generic;
using System.Linq;
using Termostat.Common.DATA.Base;

namespace Termostat.Unit.Base
{
    public class ShemaB : BaseModel
    {
        /// <summary>
        /// Slot indexes into `values` and keys into `defaultvalue`. Slot 4 has no constant and is
        /// addressed by the literal 4 throughout; it holds the IntContent sensor type.
        /// </summary>
        protected const int _Vl_p_ = 0;
        protected const int _Vl_o_ = 1;
        protected const int _Kdif_ = 2;
        protected const int _Kint_ = 3;
        protected const int _TC_ = 5;
        /// <summary>
        /// Initial values by slot, filled by createdefaul and read again by setDefaultvalue and
        /// Push whenever defaults are reapplied.
        /// </summary>
        protected Dictionary<int, float> defaultvalue;

        /// <summary>
        /// Per-slot flags, sized to valueCount. They are written by the content event handlers and
        /// OR-reduced into _HasChanged and _HasError.
        /// </summary>
        protected bool[] HASChanged;
        protected bool[] HASError;
        protected bool _HasChanged;
        protected bool _HasError;
       
        public IEXTContent[] values;
        protected  int _Num;
        private int _Prev;
        protected  string _Text;
        protected  string _ToolTipText;
        protected bool _isitHeating;
        protected  bool _HasCorector;
        protected  bool _HasGraph;
        protected bool _NeedShowRightPanel;
        protected bool _HasPID;
        protected bool _HasCr;
        protected bool _HasCh;
        protected bool _HasTC;
        public IK[] IKs;
       
      

        public event ContentChangedHandler eHAS_Changed;
        public event ContentErrorHandler eHAS_Error;
        
       
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);
        public delegate void ContentErrorHandler(object sender, ElementEventArgs eventArgs);


        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this must run on an empty dictionary.
        /// OnCreate creates a new one immediately before calling it. An override that adds more
        /// keys should not re-add these five.
        /// </summary>
        protected virtual void createdefaul()
        {
            defaultvalue.Add(_Vl_p_,0);
            defaultvalue.Add(_Vl_o_, 0);
            defaultvalue.Add(_Kdif_, 0.2F);
            defaultvalue.Add(_Kint_, 0.5F);
            defaultvalue.Add(_TC_, 23);
        }
        /// <summary>
        /// Runs from the constructor. valueCount, r0 and r1 use field initializers, so they are
        /// already set when this executes.
        /// </summary>
        protected virtual void OnCreate()
        {
            Num = 1;
            // Only the array is allocated here; the IK entries stay null until d1..d4 are
            // assigned. Every method that touches IKs[0..3] or d1..d4 depends on that assignment.
            IKs = new IK[4];
            HASChanged = new bool[valueCount];
            HASError = new bool[valueCount];
            defaultvalue = new Dictionary<int, float>();
            createdefaul();
            Text = "";
            ToolTipText = "1";
            isitHeating = true;
            HasGraph = true;
            HasCorector = true;
            values = new IEXTContent[valueCount];
            // The last constructor argument is the content's own slot index. The event handlers
            // use it to find which flag to set.
            values[_Vl_p_] = new FloatContent(defaultvalue[_Vl_p_], "Кпм", 0, 100, "{0:#0}", _Vl_p_);
            values[_Vl_o_] = new FloatContent(defaultvalue[_Vl_o_], "К21", 0, 100, "{0:#0}", _Vl_o_);
            values[_Kdif_] = new FloatContent(defaultvalue[_Kdif_], "K диф", 0, 10, "{0:#0.0}", _Kdif_);
            values[_Kint_] = new FloatContent(defaultvalue[_Kint_], "K прп", 0, 10, "{0:#0.0}", _Kint_);
            // Each step on the sensor-type selector moves by one. Its display text comes from the
            // StrGetVal and StrGetPreVal delegates, which map the integer to a sensor name.
            values[4] = new IntContent(0, "Тип НСХ", 4);
            ((IntContent)values[4]).OnlyOneStep = true;
            ((IntContent)values[4]).FunctionStrGetVal = StrGetVal;
            ((IntContent)values[4]).FunctionStrGetPreVal = StrGetPreVal;
            // When the third limit set exists, the target temperature's range is taken from d3's
            // minimum and maximum contents. Otherwise it falls back to 0..70.
            if (IKs[2] != null)
            {
                values[_TC_] = new FloatContent(defaultvalue[_TC_], "Tкомфорта", d3.Min.Value, d3.Max.Value, "{0:#0}", _TC_);
            }
            else
            {
                values[_TC_] = new FloatContent(defaultvalue[_TC_], "Tкомфорта", 0, 70, "{0:#0}", _TC_);
            }
            
        }
        /// <summary>
        /// Subscribed only to the target-temperature content. For scheme numbers of 9 and above, it
        /// pins one limit set around the new target: d2 when Num is 10, d1 otherwise. Setting
        /// Max.Min and Min.Max to TC means the maximum cannot drop below the target and the minimum
        /// cannot rise above it. For example, TC = 60 with Num 9 gives d1.Max ≥ 60 and d1.Min ≤ 60.
        /// Each bound is then validated against its new limit.
        /// </summary>
        public virtual void ShemaB_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            if (Num >= 9)
            {
                if (Num == 10)
                {
                    d2.Max.Min = TC.Value;
                    d2.Min.Max = TC.Value;
                    d2.Max.Validate();
                    d2.Min.Validate();
                }
                else
                {
                    d1.Max.Min = TC.Value;
                    d1.Min.Max = TC.Value;
                    d1.Max.Validate();
                    d1.Min.Validate();
                }
            }
        }
        /// <summary>
        /// Six slots cover indexes 0 through 5, including the literal slot 4.
        /// </summary>
        protected int valueCount = 6;
        /// <summary>
        /// Scheme numbers in r0 take the first range set in Push; r1 holds 9, 10 and 11. Any other
        /// number, such as 0 or 12, is in neither group.
        /// </summary>
        protected int[] r0 = new int[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
        protected int[] r1 = new int[3] { 9, 10, 11 };
        public ShemaB()
        {
            OnCreate();
        }

        /// <summary>
        /// Removes all handlers first. In C#, adding the same handler twice makes it run twice per
        /// event, so calling subscribe repeatedly stays idempotent. The target temperature gets a
        /// second handler, ShemaB_eHAS_Changed, for the limit pinning. The sensor-type slot is not
        /// wired to either handler.
        /// </summary>
        public virtual void subscribe()
        {
            Unsubscribe();
             ((FloatContent)values[_Vl_p_]).eHAS_Changed += Shema_eHAS_Changed;
            ((FloatContent)values[_Vl_o_]).eHAS_Changed += Shema_eHAS_Changed;
            ((FloatContent)values[_Kdif_]).eHAS_Changed += Shema_eHAS_Changed;
            ((FloatContent)values[_Kint_]).eHAS_Changed += Shema_eHAS_Changed;
            ((FloatContent)values[_TC_]).eHAS_Changed += Shema_eHAS_Changed;
            ((FloatContent)values[_Vl_p_]).eHAS_Error += Shema_eHAS_Error;
            ((FloatContent)values[_Vl_o_]).eHAS_Error += Shema_eHAS_Error;
            ((FloatContent)values[_Kdif_]).eHAS_Error += Shema_eHAS_Error;
            ((FloatContent)values[_Kint_]).eHAS_Error += Shema_eHAS_Error;
            ((FloatContent)values[_TC_]).eHAS_Error += Shema_eHAS_Error;
            ((FloatContent)values[_TC_]).eHAS_Changed += ShemaB_eHAS_Changed;
        }
        /// <summary>
        /// Clears the content state and flags for every slot and the three parts of each IK, then
        /// refreshes the bindings. The backing fields are written directly rather than through
        /// HasError and HasChanged. That way eHAS_Error and eHAS_Changed are not raised, and only
        /// the property notifications go out.
        /// </summary>
        public virtual void Unchanged()
        {
            for(int I=0;I< valueCount; I++)
            {
                values[I].Unchanged();
                HASError[I] = false;
                HASChanged[I] = false;
            }
            // Requires IKs[0..3] to be non-null; a missing entry throws here.
            for (int I = 0; I < 4; I++)
            {
                IKs[I].Max.Unchanged();
                IKs[I].Min.Unchanged();
                IKs[I].IsEnabled.Unchanged();
            }
            OnPropertyChanged(() => d1);
            d1.Update();
            OnPropertyChanged(() => d2);
            d2.Update();
            OnPropertyChanged(() => d3);
            d3.Update();
            OnPropertyChanged(() => d4);
            d4.Update();
            
            _HasError = false;
            _HasChanged = false;
            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }
        /// <summary>
        /// Each removal has its own try block, so a failure on one slot, such as a failed cast,
        /// does not stop the remaining removals. Removing a handler that was never added is a no-op
        /// in C#, so this is harmless before the first subscribe.
        /// </summary>
        public virtual void Unsubscribe(){
            try
            {
                ((FloatContent)values[_TC_]).eHAS_Changed -= ShemaB_eHAS_Changed;
            }
            catch{}
            try
            {
                ((FloatContent)values[_Vl_p_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Vl_o_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Kdif_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Kint_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((FloatContent)values[_TC_]).eHAS_Changed -= Shema_eHAS_Changed;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Vl_p_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Vl_o_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Kdif_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((FloatContent)values[_Kint_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
            try
            {
                ((FloatContent)values[_TC_]).eHAS_Error -= Shema_eHAS_Error;
            }
            catch { }
        }
        /// <summary>
        /// The setter raises eHAS_Changed and the property notification on every assignment, even
        /// when the value is the same. Anything listening to eHAS_Changed therefore sees each
        /// recomputation.
        /// </summary>
        public bool HasChanged
        {
            get{ return _HasChanged; }
            set{ 
                _HasChanged = value;
                        {
                            eHAS_Changed?.Invoke(this, new ElementEventArgs(_HasChanged));
                            OnPropertyChanged(() => HasChanged);
                        }
            }
        }
        /// <summary>
        /// Same pattern as HasChanged: every assignment raises eHAS_Error and a property
        /// notification.
        /// </summary>
        public bool HasError
        {
            get { return _HasError; }
            set { 
                _HasError = value;
                {
                    eHAS_Error?.Invoke(this, new ElementEventArgs(_HasError));
                    OnPropertyChanged(() => HasError);                   
                }
            }
        }
        /// <summary>
        /// Records the sender's error state in its slot, then recomputes the aggregate. A sender
        /// that is not IEXTContent, or whose slot index is out of range, is silently ignored by the
        /// catch. HasError is still reassigned afterwards, so listeners are notified either way.
        /// </summary>
        protected void Shema_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            try
            {
                IEXTContent content = (IEXTContent)sender;
                HASError[content.indexarray_2] =ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            }
            catch (Exception)
            {
                
            }
            HasError = hasitError();
        }
        /// <summary>
        /// Mirror of the error handler for the changed flags. A content's flag comes from its event
        /// argument, and HasChanged becomes true while any slot is flagged.
        /// </summary>
        protected void Shema_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            try
            {
                IEXTContent content = (IEXTContent)sender;
                HASChanged[content.indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            }
            catch (Exception)
            {

            }
            HasChanged = isitchanged();
        } 
        /// <summary>
        /// True as soon as any slot is flagged. An empty array yields false.
        /// </summary>
        protected bool hasitError()
        {
            for(int I=0;I<HASError.Length;I++)
            {
                if (HASError[I])
                {
                    return true;
                }
            }
            return false;
        }
        protected bool isitchanged()
        {
            for (int I = 0; I < HASChanged.Length; I++)
            {
                if (HASChanged[I])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ORs the enabled-state change across all four IKs rather than stopping early. A null
        /// entry in IKs throws.
        /// </summary>
        public virtual bool HasEnabledCh()
        {                     
            bool haschanged = false;
            foreach (IK ik in IKs)
            {
                haschanged |= ik.IsEnabled.HasChanged;
            }
            return haschanged;
        }
        /// <summary>
        /// True if any IK's maximum or minimum content reports a change.
        /// </summary>
        public virtual bool HasTMaxMinCh()
        {
            bool haschanged = false;
            foreach (IK ik in IKs)
            {
                haschanged |= ik.Max.HasChanged;
                haschanged |= ik.Min.HasChanged;
            }
            return haschanged;
        }
        /// <summary>
        /// Includes every slot in `values`, including the sensor-type IntContent at index 4 and the
        /// target temperature.
        /// </summary>
        public virtual bool HasCoefCh()
        {
            bool haschanged = false;
            foreach (IEXTContent item in values)
            {
                haschanged |= item.HasChanged;
            }
            return haschanged;
        }

        /// <summary>
        /// Display text for the selector's value as returned by GetPreValue, using the same mapping
        /// as StrGetVal.
        /// </summary>
        public virtual string StrGetPreVal()
        {
            return convertsix(((IntContent)values[4]).GetPreValue(), "Pt100", "100П", "Pt500", "500П", "Pt1000", "1000П");

        }

        /// <summary>
        /// Maps 0..5 to the six given strings in order and any other value to its decimal text. For
        /// example, 2 gives "Pt500", while 7 or -1 give "7" or "-1".
        /// </summary>
        protected string convertsix(int value,string res1,string res2,string res3,string res4,string res5,string res6)
        {
            switch (value)
            {
                case 0:
                    return res1;
                case 1:
                    return res2;
                case 2:
                    return res3;
                case 3:
                    return res4;
                case 4:
                    return res5;
                case 5:
                    return res6;
                default:
                    return value.ToString();
            }
        }
        public virtual string StrGetVal()
        {
            return convertsix(((IntContent)values[4]).GetValue(), "Pt100", "100П", "Pt500", "500П", "Pt1000", "1000П");
            
        }
        public int Num
        {
            get
            {
                return _Num;
            }
            set
            {
                _Num = value;
                OnPropertyChanged(() => Num);
            }
        }
        public int Prev
        {
            get
            {
                return _Prev;
            }
            set
            {
                _Prev = value;
                OnPropertyChanged(() => Prev);
            }
        }
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                OnPropertyChanged(() => Text);
            }
        }
        public string ToolTipText
        {
            get { return _ToolTipText; }
            set { _ToolTipText = value; OnPropertyChanged(() => ToolTipText); }
        }
        public bool isitHeating
        {
            get { return _isitHeating; }
            set
            {
                _isitHeating = value;
                OnPropertyChanged(() => isitHeating);
            }
        }
        public bool HasCorector
        {
            get { return _HasCorector; }
            set
            {
                _HasCorector = value;
                OnPropertyChanged(() => HasCorector);
                OnPropertyChanged(() => NeedShowRightPanel);
            }
        }
        public bool HasGraph
        {
            get {return _HasGraph; }
            set
            {
                _HasGraph = value;
                OnPropertyChanged(() => HasGraph);
                OnPropertyChanged(() => NeedShowRightPanel);
            }
        }
        /// <summary>
        /// Derived, with no backing field. The HasGraph and HasCorector setters raise its
        /// notification so bindings recompute it.
        /// </summary>
        public bool NeedShowRightPanel
        {
            get { return (_HasGraph || _HasCorector); }
        }
        public bool HasPID
        {
            get { return _HasPID; }
            set
            {
                _HasPID = value;
                OnPropertyChanged(() => HasPID);
            }
        }
        public bool HasCr
        {
            get { return _HasCr; }
            set
            {
                _HasCr = value;
                OnPropertyChanged(() => HasCr);
            }
        }
        public bool HasCh
        {
            get { return _HasCh; }
            set
            {
                _HasCh = value;
                OnPropertyChanged(() => HasCh);
            }
        }
        public bool HasTC
        {
            get { return _HasTC; }
            set
            {
                _HasTC = value;
                OnPropertyChanged(() => HasTC);
            }
        }
        /// <summary>
        /// d1..d4 are named views over IKs[0]..IKs[3]. Assigning through them replaces the array
        /// entry and notifies the binding.
        /// </summary>
        public IK d1
        {
            get 
            {
                return IKs[0];

            }
            set 
            { 
                IKs[0]=value;
                OnPropertyChanged(() => d1);
            }
        }
        public IK d2
        {
            get
            {
                return IKs[1];

            }
            set
            {
                IKs[1] = value;
                OnPropertyChanged(() => d2);
            }
        }
        public IK d3
        {
            get
            {
                return IKs[2];

            }
            set
            {
                IKs[2] = value;
                OnPropertyChanged(() => d3);
            }
        }
        public IK d4
        {
            get
            {
                return IKs[3];

            }
            set
            {
                IKs[3] = value;
                OnPropertyChanged(() => d4);
            }
        }
        /// <summary>
        /// Typed views over the `values` slots. The setter replaces the slot but does not move
        /// event subscriptions from the old content to the new one.
        /// </summary>
        public FloatContent TC
        {
            get { return (FloatContent)(values[_TC_]); }
            set { values[_TC_]=value;OnPropertyChanged(() => TC); }
        }
        public FloatContent Cr
        {
            get { return (FloatContent)(values[_Vl_p_]);}
            set { values[_Vl_p_] = value; OnPropertyChanged(() => Cr); }
        }
        public FloatContent Ch
        {
            get { return (FloatContent)(values[_Vl_o_]);}
            set { values[_Vl_o_] = value; OnPropertyChanged(() => Ch); }
        }
        public FloatContent PIDcint
        {
            get { return (FloatContent)(values[_Kint_]);}
            set { values[_Kint_] = value; OnPropertyChanged(() => PIDcint); }
        }
        public FloatContent PIDcdif
        {
            get { return (FloatContent)(values[_Kdif_]);}
            set { values[_Kdif_] = value; OnPropertyChanged(() => PIDcdif); }
        }
        public IntContent type_TC
        {
            get { return (IntContent)(values[4]);}
            set { values[4] = value; OnPropertyChanged(() => type_TC); }
        }       



        /// <summary>
        /// Resets only the four coefficient slots. The target temperature and the sensor type keep
        /// their current values.
        /// </summary>
        protected virtual void setDefaultvalue()
        {
            Cr.SetValue_n(defaultvalue[_Vl_p_]);
            Ch.SetValue_n(defaultvalue[_Vl_o_]);
            PIDcdif.SetValue_n(defaultvalue[_Kdif_]);
            PIDcint.SetValue_n(defaultvalue[_Kint_]);
        }
        /// <summary>
        /// Membership test against r0. The overloads check the current Num and the previous number
        /// Prev.
        /// </summary>
        public bool contain0(int num)
        {
            return r0.Contains(num);
        }
        public bool contain0()
        {
            return contain0(Num);
        }
        public bool contain00()
        {
            return contain0(Prev);
        }
        protected bool contain1(int num)
        {
            return r1.Contains(num);
        }
        /// <summary>
        /// Applies a scheme copy when switching from prevnum to Copy.num. If the old and new
        /// numbers share a group (both in r0 or both in r1), the IK texts and enabled flags are
        /// copied without range arguments to CopyValues. Otherwise a full default range set is
        /// applied for the new group.
        /// </summary>
        public virtual void Push(DShemaB Copy, int prevnum)
        {
            Num = Copy.num;
            Prev = prevnum;
            Text=Copy.Text;
            ToolTipText = Copy.ToolTipText;
            isitHeating = Copy.isitHeating;
            HasGraph = Copy.HasGraph;
            HasCorector = Copy.HasCorector;
            HasPID = Copy.HasPID;
            HasCr = Copy.HasCr;
            HasCh = Copy.HasCh;
            setDefaultvalue();
            // Examples: 10 from 9 are both in r1, so this branch runs. 3 from 10 are in different
            // groups, so the else branch resets the ranges.
            if(((contain0(Num) && contain0(prevnum)) || (contain1(Num) && contain1(prevnum))))
            {               
                // Copy.IKs is read at indexes 1 through 4 and mapped onto d1..d4, which live at
                // IKs[0] through IKs[3].
                d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled);
                d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled);
                d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled);
                d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled);
                // Within r1, the target's limits follow one limit set's current values: d2 for
                // scheme 10, d1 for 9 and 11. This matches the pairing used by
                // ShemaB_eHAS_Changed.
                if(contain1(Num) && contain1(prevnum))
                {

                    if (Num == 10)
                    {
                        TC.Min = d2.Min.Value;
                        TC.Max = d2.Max.Value;
                    }
                    else
                    {
                        TC.Min = d1.Min.Value;
                        TC.Max = d1.Max.Value;
                    }
                }
              
            }
            else
            {
                // Only numbers 1..8 take this branch. Every other number takes the second naming
                // and the ranges below, including 0 and values above 11.
                if(contain0(Num))
                {
                    TC.Name = "Т Комфорта";
                    // The last two arguments per IK differ by group. In this group they are 30/95,
                    // 20/70, 15/30 and -30/10.
                    d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 30, 95);
                    d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 20, 70);
                    d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 15, 30);
                    d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, -30, 10);
                    // The target goes back to its stored default, 23 unless createdefaul is
                    // overridden.
                    TC.SetValue_n(defaultvalue[_TC_]);
                    // These lines set the outer limits within which each IK's minimum and maximum
                    // contents may move. They are identical for Min and Max: 0..150 for d1 and d2,
                    // -10..50 for d3, and -60..50 for d4.
                    d1.Min.Min = 0;
                    d2.Min.Min = 0;
                    d3.Min.Min = -10;
                    d4.Min.Min = -60;

                    d1.Min.Max = 150;
                    d2.Min.Max = 150;
                    d3.Min.Max = 50;
                    d4.Min.Max = 50;


                    d1.Max.Min = 0;
                    d2.Max.Min = 0;
                    d3.Max.Min = -10;
                    d4.Max.Min = -60;

                    d1.Max.Max = 150;
                    d2.Max.Max = 150;
                    d3.Max.Max = 50;
                    d4.Max.Max = 50;
                    // The target's lower limit is whatever d3's minimum content holds after the
                    // CopyValues call above, which received 15 and 30. The upper limit is fixed at
                    // 30. Validate then rechecks the target against these limits.
                    TC.Min = d3.Min.Value;
                    TC.Max = 30;
                    TC.Validate();
                  
                }
                else
                {
                    TC.Name = "Т ГВС";
                    // In the second group, d1 and d2 receive 40/70, d3 receives 30/95 and d4
                    // receives 20/70. The target is preset to 60.
                    d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 40, 70);
                    d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 40, 70);
                    d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 30, 95);
                    d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, 20, 70);
                    TC.SetValue_n(60);
                    // Outer limits for the second group: 30..80 for d1 and d2, and 0..150 for d3
                    // and d4.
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
                    // For example, with Num 10 the target's range becomes d2's current minimum and
                    // maximum; any other number in this branch uses d1. The target is set to 60
                    // again after its range is derived, and then validated.
                    if (Num == 10)
                    {
                        TC.Min = d2.Min.Value;
                        TC.Max = d2.Max.Value;
                    }
                    else
                    {
                        TC.Min = d1.Min.Value;
                        TC.Max = d1.Max.Value;
                    }
                    TC.SetValue_n(60);
                    TC.Validate();
                }

            }
         
            
        }
        /// <summary>
        /// Used when no previous scheme number is given. Prev is set equal to Num, and the range
        /// defaults for Num's group are always applied; no existing bounds are preserved. Like the
        /// two-argument overload, any number outside 1..8 takes the second branch.
        /// </summary>
        public virtual void Push(DShemaB Copy)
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
            setDefaultvalue();
            if (contain0(Num))
            {
               
                TC.Name = "Т Комфорта";
                // Same Copy.IKs index offset as the two-argument Push: entries 1..4 feed d1..d4.
                d1.CopyValues(1, Copy.IKs[1].Text, Copy.IKs[1].isEnabled, Copy.IKs[1].Coulditbedisabled, 30, 95);
                d2.CopyValues(2, Copy.IKs[2].Text, Copy.IKs[2].isEnabled, Copy.IKs[2].Coulditbedisabled, 20, 70);
                d3.CopyValues(3, Copy.IKs[3].Text, Copy.IKs[3].isEnabled, Copy.IKs[3].Coulditbedisabled, 15, 30);
                d4.CopyValues(4, Copy.IKs[4].Text, Copy.IKs[4].isEnabled, Copy.IKs[4].Coulditbedisabled, -30, 10);
                TC.SetValue_n(defaultvalue[_TC_]);
                d1.Min.Min = 0;
                d2.Min.Min = 0;
                d3.Min.Min = -10;
                d4.Min.Min = -60;

                d1.Min.Max = 150;
                d2.Min.Max = 150;
                d3.Min.Max = 50;
                d4.Min.Max = 50;


                d1.Max.Min = 0;
                d2.Max.Min = 0;
                d3.Max.Min = -10;
                d4.Max.Min = -60;

                d1.Max.Max = 150;
                d2.Max.Max = 150;
                d3.Max.Max = 50;
                d4.Max.Max = 50;
                TC.Min = d3.Min.Value;
                TC.Max = 30;
                TC.Validate();

            }
            else
            {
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
                if (Num == 10)
                {
                    TC.Min = d2.Min.Value;
                    TC.Max = d2.Max.Value;
                }
                else
                {
                    TC.Min = d1.Min.Value;
                    TC.Max = d1.Max.Value;
                }
                TC.SetValue_n(60);
                TC.Validate();
            }

            
        }
        /// <summary>
        /// Truncates the history of the four coefficient contents and of both bound contents of
        /// every IK. The target temperature and sensor type are not included. The result is always
        /// true.
        /// </summary>
        public virtual bool TruncateHistory()
        {
            Cr.TruncateHistory();
            Ch.TruncateHistory();
            PIDcdif.TruncateHistory();
            PIDcint.TruncateHistory();
            for(int I=0;I<4;I++)
            {
                IKs[I].Max.TruncateHistory();
                IKs[I].Min.TruncateHistory();
            }

            return true;
        }

        /// <summary>
        /// Re-raises notifications for the flags, the four IK views and the value properties, and
        /// asks each IK to refresh its own bindings. Num, Prev, Text, HasTC and type_TC are not
        /// re-announced here.
        /// </summary>
        public virtual void Update()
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
        }
    }
    

}
