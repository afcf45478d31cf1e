/*
 * Builds two heating curves of supply temperature against outdoor temperature from the parameters
 * in Basis, and tracks edit and error flags for every point. OnCreate lays out eight outdoor
 * breakpoints in temperature and wraps the six inner ones as editable Temteraturel items. It then
 * fills Values1 with the TMain curve and Values2 with the TO curve; each list starts with Basis's
 * own T11 or T21 object and ends with Basis.Tn. Subscribe routes every item's change and error
 * events into the per-slot arrays HASChanged_GZ and HASError_GZ, whose OR sets HasChanged and
 * HasError and re-raises eHAS_Changed and eHAS_Error. A Basis change rebuilds the breakpoints,
 * their bounds, both curves and the labels, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using OxyPlot;

using Termostat.Common;
using Termostat.ContentClasess;

using UEventPools;

namespace Termostat.Unit.Base
{
    public class GraphzB : BaseModel,IDisposable
    {
        public delegate void ContentChangedHandler(object sender, ElementEventArgs eventArgs);
        public delegate void ContentErrorHandler(object sender, ElementEventArgs eventArgs);
        /// <summary>
        /// Raised by the HasChanged setter on every assignment, including one that stores the same
        /// value.
        /// </summary>
        public event ContentChangedHandler eHAS_Changed;
        public event ContentErrorHandler eHAS_Error;

        /// <summary>
        /// Running index handed to FloatContent only when a curve point falls back to its default.
        /// OnCreate resets it to zero, and each fallback increments it.
        /// </summary>
        protected int indexarray = 0;

        /// <summary>
        /// Each array has 24 slots, one for each item's indexarray_2. HasError and HasChanged are
        /// the OR of all slots, so a flag stays set until its own item reports false or a clear
        /// method runs.
        /// </summary>
        public bool[] HASError_GZ;
        public bool[] HASChanged_GZ;
        /// <summary>
        /// Both dictionaries share the integer keys declared below. keis holds display text and
        /// defaultvalue holds the fallback value for the same key.
        /// </summary>
        protected Dictionary<int, string> keis;
        protected Dictionary<int, float> defaultvalue;

        /// <summary>
        /// Exponent of q in TMain and TO. A value below 1 bends the curve upward between its two
        /// ends.
        /// </summary>
        protected const float my = 0.8f;

        /// <summary>
        /// Keys 0 to 3 name the four Basis parameters; keys 4 to 7 name the fallback outdoor points
        /// used by CreateValue1 and CreateValue2.
        /// </summary>
        protected const int _tn_ = 0;
        protected const int _th_ = 1;
        protected const int _TpMax_ = 2;
        protected const int _ToMax_ = 3;
        protected const int _t1_ = 4;
        protected const int _t2_ = 5;
        protected const int _t3_ = 6;
        protected const int _t4_ = 7;

        /// <summary>
        /// Fills keis and defaultvalue. It must run before CreateValue1 and CreateValue2, whose
        /// catch blocks read both dictionaries.
        /// </summary>
        protected virtual void Create()
        {
            keis = new Dictionary<int, string>();

            defaultvalue = new Dictionary<int, float>();

            keis.Add(_tn_, "Tнв min");
            keis.Add(_th_, "Тбаланса");
            keis.Add(_TpMax_, "T11 Max");
            keis.Add(_ToMax_, "T21 Max");

            defaultvalue.Add(_tn_, -30f);
            defaultvalue.Add(_th_, 20f);
            defaultvalue.Add(_TpMax_, 95f);
            defaultvalue.Add(_ToMax_, 70f);

            // The key text doubles as the point label, and the value added below for the same key
            // is the default supply temperature at that point.
            keis.Add(_t1_, "-20");
            keis.Add(_t2_, "-10");
            keis.Add(_t3_, "0");
            keis.Add(_t4_, "8");

            defaultvalue.Add(_t1_, 75f);
            defaultvalue.Add(_t2_, 40f);
            defaultvalue.Add(_t3_, 30f);
            defaultvalue.Add(_t4_, 20f);
        }

        private GraphBasis _Basis;
        /// <summary>
        /// Параметры графика
        /// </summary>
        public GraphBasis Basis
        {
            get { return _Basis; }
            set { _Basis = value; OnPropertyChanged(() => Basis); }
        }

        /// <summary>
        /// Six editable outdoor breakpoints, mirroring temperature[1] to temperature[6]. The outer
        /// points are Basis.Tmin and Basis.Tn, which are edited through Basis.
        /// </summary>
        public ObservableCollection<FloatContent> Temteraturel;

        protected ObservableCollection<string> _Labels;

        /// <summary>
        /// метод создания объекта
        /// </summary>
        protected virtual void OnCreate()
        {
            // The state is rebuilt from scratch, so calling OnCreate again discards earlier items
            // and their subscriptions.
            indexarray = 0;

            HASError_GZ = new bool[24];
            HASChanged_GZ = new bool[24];

            // Eight outdoor breakpoints: index 0 is Tmin, index 7 is Tn, and 1 to 6 are spaced
            // evenly between them.
            temperature = new float[8];

            Basis = new GraphBasis();

            Create();

            temperature[0] = Basis.Tmin.Value;

            temperature[7] = Basis.Tn.Value;

            Temteraturel = new ObservableCollection<FloatContent>();

            // The step is truncated to an integer. For example, Tmin -30 and Tn 8 give (30 + 8) /
            // 7 = 5.43, so k = 5 and the breakpoints are -30, -25, -20, -15, -10, -5, 0, then 8 at
            // index 7.
            int k = (int)((Math.Abs(Basis.Tmin.Value) + Math.Abs(Basis.Tn.Value)) / 7);

            for (int i = 1; i < 7; i++)
                temperature[i] = temperature[i - 1] + k;

            // Each inner breakpoint may move to within 1 degree of its neighbours. The last
            // argument, 17 to 22, keeps these items away from the indices used by the curve
            // points.
            for (int i = 1; i < 7; i++)
                Temteraturel.Add(new FloatContent(temperature[i],
                                 temperature[i].ToString("f0"), temperature[i - 1] + 1, temperature[i + 1] - 1, 16+i));

            // Values1 must exist before CreateValue2, because the catch block in CreateValue2
            // reads Values1 for its upper bound.
            CreateValue1();
            CreateValue2();

            // Hooks up every item created above, so this call must come after both curves and
            // Temteraturel exist.
            Subscribe();

            Labels = new ObservableCollection<string>();

            // SetLabel reads Values1.Count, so it depends on CreateValue1 having run.
            SetLabel();
        }

        /// <summary>
        /// Recomputes only temperature and the labels, using the same truncated spacing as
        /// OnCreate. Callers must update Temteraturel and the curves themselves, as
        /// Basis_eHAS_Changed does.
        /// </summary>
        public virtual void CreateTemperatureTnv()
        {
            temperature[0] = Basis.Tmin.Value;

            temperature[7] = Basis.Tn.Value;

            int k = (int)((Math.Abs(Basis.Tmin.Value) + Math.Abs(Basis.Tn.Value)) / 7);

            for (int i = 1; i < 7; i++)
                temperature[i] = temperature[i - 1] + k;

            SetLabel();
        }

        /// <summary>
        /// Chains the bounds so the six breakpoints stay ordered. Each Min is the previous value
        /// (Tmin for the first), and each Max is the next value (Tn for the last). The Max loop
        /// runs backwards from index 4 because each step reads the value of the entry after it.
        /// </summary>
        public void setMIN_MAX()
        {
            Temteraturel[0].Min = Basis.Tmin.Value;
            for (int i = 1; i < 6; i++)
                Temteraturel[i].Min = Temteraturel[i - 1].Value;

            Temteraturel[5].Max = Basis.Tn.Value;
            for (int i = 4; i >= 0; i--)
                Temteraturel[i].Max = Temteraturel[i + 1].Value;
        }

        /// <summary>
        /// OnCreate and the virtual methods it calls run inside this base constructor, so any
        /// derived overrides run before the derived constructor body.
        /// </summary>
        public GraphzB()
        {
            OnCreate();
        }

        /// <summary>
        /// Подписка
        /// </summary>
        public virtual void Subscribe()
        {
            // Removing the handlers first keeps repeated Subscribe calls from attaching a handler
            // twice. In C#, removing a handler that was never attached has no effect.
            UnSubscribe();

            Basis.Subscribe();


            Basis.eHAS_Changed += Basis_eHAS_Changed;
            Basis.eHAS_Error += Basis_eHAS_Error;

            // Covers positions 0 to 6. Position 0 is Basis.T11 or Basis.T21 itself, and Values1[7]
            // and Values2[7] (Basis.Tn) are not hooked here.
            for (int i = 0; i <= 6; i++)
            {
                Values1[i].eHAS_Changed += Item_eHAS_Changed;
                Values1[i].eHAS_Error += Item_eHAS_Error;

                Values2[i].eHAS_Changed += Item_eHAS_Changed;
                Values2[i].eHAS_Error += Item_eHAS_Error;

                // Temteraturel has six entries, so this guard skips the breakpoint at i = 6.
                if (i < Temteraturel.Count)
                {
                    Temteraturel[i].eHAS_Changed += Item_eHAS_Changed;
                    Temteraturel[i].eHAS_Error += Item_eHAS_Error;
                }
                try
                {
                    Values1[i].eHAS_Changed += Item1_eHAS_Changed;
                }
                catch { }
                try
                {
                    Values2[i].eHAS_Changed += Item2_eHAS_Changed;
                }
                catch { }
            }
            for (int i = 0; i < Temteraturel.Count; i++)
            {
                try
                {
                    Temteraturel[i].eHAS_Changed += Item3_eHAS_Changed;
                }
                catch { }
            }
        }

        /// <summary>
        /// Empty hook that runs whenever a breakpoint in Temteraturel changes; subclasses override
        /// it.
        /// </summary>
        public virtual void Item3_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {

        }
        /// <summary>
        /// Resets every child's changed state along with all 24 flag slots.
        /// </summary>
        public virtual void Unchanged()
        {
            Basis.Unchanged();

            for (int i = 0; i < Values1.Count; i++)
            {
                Values1[i].Unchanged();
                Values2[i].Unchanged();
            }
            for (int i = 0; i < Temteraturel.Count; i++)
            {
                Temteraturel[i].Unchanged();
            }
            for (int i = 0; i < 24; i++)
            {
                HASError_GZ[i] = false;
                HASChanged_GZ[i] = false;
            }
            // Writes the backing fields rather than the properties, so eHAS_Changed and eHAS_Error
            // are not raised. Only PropertyChanged is raised, just below.
            _HasError = false;
            _HasChanged = false;

            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }

        /// <summary>
        /// Отмена подписки
        /// </summary>
        public virtual void UnSubscribe()
        {
            // Mirrors Subscribe. Each removal is wrapped on its own, so one exception does not
            // stop the removals after it.
            Basis.UnSubscribe();
            try
            {
                Basis.eHAS_Changed -= Basis_eHAS_Changed;
            }
            catch { }

            try
            {
                Basis.eHAS_Error -= Basis_eHAS_Error;
            }
            catch { }

            for (int i = 0; i <= 6; i++)
            {
                try
                {
                    Values1[i].eHAS_Changed -= Item_eHAS_Changed;
                }
                catch { }
                try
                {
                    Values1[i].eHAS_Error -= Item_eHAS_Error;
                }
                catch { }

                try
                {
                    Values2[i].eHAS_Changed -= Item_eHAS_Changed;
                }
                catch { }
                try
                {
                    Values2[i].eHAS_Error -= Item_eHAS_Error;
                }
                catch { }

                // At i = 6 this indexes past the six breakpoints. The surrounding try lets the
                // loop go on to the Values handlers below.
                try
                {
                    Temteraturel[i].eHAS_Changed -= Item_eHAS_Changed;
                }
                catch { }
                try
                {
                    Temteraturel[i].eHAS_Error -= Item_eHAS_Error;
                }
                catch { }
                try
                {
                    Values1[i].eHAS_Changed -= Item1_eHAS_Changed;
                }
                catch { }
                try
                {
                    Values2[i].eHAS_Changed -= Item2_eHAS_Changed;
                }
                catch { }
            }
            for (int i = 0; i < Temteraturel.Count; i++)
            {
                try
                {
                    Temteraturel[i].eHAS_Changed -= Item3_eHAS_Changed;
                }
                catch { }
            }

        }

        #region Свойнства меток

        /// <summary>
        /// Label_0 to Label_6 bind to the first seven Labels entries. Label_0 is the Tmin text.
        /// </summary>
        public string Label_0
        {
            get { return Labels[0]; }
            set { Labels[0] = value; OnPropertyChanged(() => Label_0); }
        }

        public string Label_1
        {
            get { return Labels[1]; }
            set { Labels[1] = value; OnPropertyChanged(() => Label_1); }
        }

        public string Label_2
        {
            get { return Labels[2]; }
            set { Labels[2] = value; OnPropertyChanged(() => Label_2); }
        }

        public string Label_3
        {
            get { return Labels[3]; }
            set { Labels[3] = value; OnPropertyChanged(() => Label_3); }
        }

        public string Label_4
        {
            get { return Labels[4]; }
            set { Labels[4] = value; OnPropertyChanged(() => Label_4); }
        }

        public string Label_5
        {
            get { return Labels[5]; }
            set { Labels[5] = value; OnPropertyChanged(() => Label_5); }
        }

        public string Label_6
        {
            get { return Labels[6]; }
            set { Labels[6] = value; OnPropertyChanged(() => Label_6); }
        }
        /// <summary>
        /// Raised after SetLabel rebuilds the list, because replacing the list items does not
        /// notify bindings on the individual Label_n properties.
        /// </summary>
        private void updatelabel()
        {
            OnPropertyChanged(() => Label_0);

            OnPropertyChanged(() => Label_1);

            OnPropertyChanged(() => Label_2);

            OnPropertyChanged(() => Label_3);

            OnPropertyChanged(() => Label_4);

            OnPropertyChanged(() => Label_5);

            OnPropertyChanged(() => Label_6);

        }


        /// <summary>
        /// Produces eight labels: Tmin, temperature[1] to temperature[6], then Tn, all rounded to
        /// whole numbers.
        /// </summary>
        public virtual void SetLabel()
        {
            Labels.Clear();
            Labels.Add(Basis.Tmin.Value.ToString("F0"));
            // Values1.Count is 8, so the loop takes temperature[1] to temperature[6].
            for (int i = 1; i < Values1.Count - 1; i++)
                Labels.Add(temperature[i].ToString("F0"));
            Labels.Add(Basis.Tn.Value.ToString("F0"));

            OnPropertyChanged(() => Labels);
            updatelabel();
        }
        #endregion

        public ObservableCollection<string> Labels
        {
            get { return _Labels; }
            set { _Labels = value; OnPropertyChanged(() => Labels); }
        }

        #region Обработчики событий
        /// <summary>
        /// Basis's own flag comes from the event argument and is not stored in HASError_GZ, so it
        /// counts only until the next recomputation from the slots.
        /// </summary>
        protected virtual void Basis_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            HasError = hasitError() || ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
        }

        /// <summary>
        /// Basis parameters changed, so everything derived from them is rebuilt: breakpoints,
        /// breakpoint items and bounds, both curves, the hook, then the labels.
        /// </summary>
        protected virtual void Basis_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            CreateTemperatureTnv();
            for (int i = 0; i < 6; i++)
            {
                float val = temperature[i + 1];
                // Bounds are opened to the full float range before the new value is written.
                // setMIN_MAX then rebuilds the bounds from the new values.
                Temteraturel[i].Min = float.MinValue; Temteraturel[i].Max = float.MaxValue;
                Temteraturel[i].Value = val;
            }
            setMIN_MAX();
            recalcvalue1();
            recalcvalue2();
            updatevalue();
            SetLabel();
            // As with errors, the Basis flag from the event is ORed in but not stored in a slot.
            HasChanged = isitchanged() || ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
        }

        /// <summary>
        /// Empty hook called after both curves are recalculated; subclasses override it.
        /// </summary>
        protected virtual void updatevalue()
        {

        }

        #endregion



        /// <summary>
        /// Normalised load: 0 at tnv = Tn and 1 at tnv = Tmin. For Tn 20 and Tmin -30, tnv -5 gives
        /// 25 / 50 = 0.5. This is float division, so Tn equal to Tmin gives infinity or NaN rather
        /// than an exception.
        /// </summary>
        protected float Q(float tnv)
        {
            return (Basis.Tn.Value - tnv) / (Basis.Tn.Value - Basis.Tmin.Value);
        }

        /// <summary>
        /// Mean of the two end temperatures. For example, T11 95 and T21 70 give 82.5.
        /// </summary>
        protected float teta()
        {
            return 0.5f * (Basis.T11.Value + Basis.T21.Value);
        }
        /// <summary>
        /// At q = 1 the terms reduce to T11, and at q = 0 they reduce to Tn. Example with Tn 20,
        /// T11 95, T21 70 and q 0.5: 20 + 62.5 * 0.574 + 12.5 * 0.5 ≈ 62.2.
        /// </summary>
        protected float TMain(float tnv)
        {
            float Teta = teta();
            float q = Q(tnv);

            return (Basis.Tn.Value + (Teta - Basis.Tn.Value) * (float)Math.Pow(q, my)
                + (Basis.T11.Value - Teta) * q);
        }

        /// <summary>
        /// Same form as TMain but ends at T21 when q = 1. With the same inputs the last term is
        /// -6.25, giving about 49.7, which rounds to 50.
        /// </summary>
        protected float TO(float tnv)
        {
            float Teta = teta();

            float q = Q(tnv);

            return (Basis.Tn.Value + (Teta - Basis.Tn.Value) * (float)(Math.Pow(q, my))
                + (Basis.T21.Value - Teta) * q);

        }

        /// <summary>
        /// Values1 holds eight points aligned with temperature: index 0 is the Basis.T11 object,
        /// indices 1 to 6 are computed, and index 7 is the Basis.Tn object.
        /// </summary>
        public virtual void CreateValue1()
        {
            Values1 = new List<FloatContent>();
            Values1.Add(Basis.T11);
            for (int i = 0; i < 6; i++)
                try
                {
                    // The point is rounded to whole degrees and allowed between Tn + 1 and 150. It
                    // is labelled with its outdoor breakpoint and given index 0 to 5.
                    FloatContent el = new FloatContent(
                        (float)Math.Round(TMain(temperature[i + 1]), 0),
                        temperature[i + 1].ToString("F0"),
                        Basis.Tn.Value + 1,
                        150,
                        "{0:#0}",
                        (i)
                        );


                    Values1.Add(el);
                }
                catch
                {
                    // If construction throws, the point uses the default value and key text stored
                    // at i + _t1_, and takes the next indexarray number.
                    FloatContent el = new FloatContent(
                           defaultvalue[i + _t1_],
                           keis[i + _t1_],
                           Basis.Tn.Value + 1,
                           150,
                           "{0:#0.#}",
                           indexarray++
                           );
                    Values1.Add(el);
                }
            // Values1 ends with the Tn object itself, so edits to Basis.Tn appear in the curve as
            // well.
            Values1.Add(Basis.Tn);
        }


        /// <summary>
        /// Returns the value that position i of Values1 would hold: T11 at 0, Tn at 7, otherwise
        /// the rounded TMain at temperature[i].
        /// </summary>
        public float CreatTValue1(int i)
        {
           float k= 0;
           if(i==0)
                k=Basis.T11.Value;
           else
            if(i==7)
                k= Basis.Tn.Value;
           else
                k = (float)Math.Round(TMain(temperature[i]), 0);
            return k;
        }
        /// <summary>
        /// Same mapping as CreatTValue1 for the second curve, with T21 at position 0 and TO in
        /// between.
        /// </summary>
        public float CreatTValue2(int i)
        {
            float k = 0;
            if (i == 0)
                k = Basis.T21.Value;
            else
            if(i==7)
                k = Basis.Tn.Value;
            else
                k = (float)Math.Round(TO(temperature[i]), 0);
            return k;
        }
        /// <summary>
        /// Updates the curve in place and raises each item's events; the caller then recomputes the
        /// aggregate flags.
        /// </summary>
        public virtual void recalcvalue1()
        {
            Values1[0].Value = Basis.T11.Value;
            for (int i = 0; i < 6; i++)
                try
                {
                    float k = (float)Math.Round(TMain(temperature[i + 1]), 0);
                    // Points whose rounded value has not changed are left untouched, so they raise
                    // no change event.
                    if (Values1[i + 1].Value != k)
                    {
                        Values1[i + 1].Min = Basis.Tn.Value;
                        Values1[i + 1].Max = Basis.T11.Value;
                        Values1[i + 1].Value = (float)Math.Round(TMain(temperature[i + 1]), 0);
                    }
                }
                catch
                {
                    if (Values1[i + 1].Value != defaultvalue[i + _t1_])
                    {
                        Values1[i + 1].Min = Basis.Tn.Value;
                        Values1[i + 1].Max = Basis.T11.Value;
                        Values1[i + 1].Value = defaultvalue[i + _t1_];
                    }
                }
            if (Values1[7].Value != Basis.Tn.Value)
                Values1[7].Value = Basis.Tn.Value;

        }

        /// <summary>
        /// Same as recalcvalue1, but writes through SetValue_n and only when the value differs.
        /// </summary>
        public virtual void recalcvalue1_n()  // запись без вызова события
        {
            if (Values1[0].Value != Basis.T11.Value)
                Values1[0].SetValue_n(Basis.T11.Value);
            for (int i = 0; i < 6; i++)
                try
                {
                    float k = (float)Math.Round(TMain(temperature[i + 1]), 0);
                    if (Values1[i + 1].Value != k)
                    {
                        Values1[i + 1].Min = Basis.Tn.Value;
                        Values1[i + 1].Max = Basis.T11.Value;
                        Values1[i + 1].SetValue_n((float)Math.Round(TMain(temperature[i + 1]), 0));
                    }
                }
                catch
                {
                    if (Values1[i + 1].Value != defaultvalue[i + _t1_])
                    {
                        Values1[i + 1].Min = Basis.Tn.Value;
                        Values1[i + 1].Max = Basis.T11.Value;
                        Values1[i + 1].SetValue_n(defaultvalue[i + _t1_]);
                    }
                }

            if (Values1[7].Value != Basis.Tn.Value)
                Values1[7].SetValue_n(Basis.Tn.Value);

        }

        /// <summary>
        /// Unlike recalcvalue1, every inner point is rewritten whether or not its value changed.
        /// The upper bound is also T11, not T21.
        /// </summary>
        public virtual void recalcvalue2()
        {
            Values2[0].Value = Basis.T21.Value;
            for (int i = 0; i < 6; i++)
                try
                {
                    {
                        Values2[i + 1].Min = Basis.Tn.Value;
                        Values2[i + 1].Max = Basis.T11.Value;
                        Values2[i + 1].Value = (float)Math.Round(TO(temperature[i + 1]), 0);
                    }
                }
                catch
                {
                    if (Values2[i + 1].Value != defaultvalue[i + _t1_])
                    {
                        Values2[i + 1].Min = Basis.Tn.Value;
                        Values2[i + 1].Max = Values1[i + 1].Value;
                        Values2[i + 1].Value = defaultvalue[i + _t1_];
                    }
                }
            if (Values2[7].Value != Basis.Tn.Value)
                Values2[7].Value = Basis.Tn.Value;

        }

        /// <summary>
        /// Writes without events, like recalcvalue1_n.
        /// </summary>
        public virtual void recalcvalue2_n()
        {
            if (Values2[0].Value != Basis.T21.Value)
                Values2[0].SetValue_n(Basis.T21.Value);
            for (int i = 0; i < 6; i++)
                try
                {
                    float k = (float)Math.Round(TO(temperature[i + 1]), 0);
                    if (Values2[i + 1].Value != k)
                    {
                        // The bounds are widened to 0..150 around SetValue_n, then narrowed back
                        // to Tn..T11.
                        Values2[i + 1].Min = 0;
                        Values2[i + 1].Max = 150;
                        Values2[i + 1].SetValue_n((float)Math.Round(TO(temperature[i + 1]), 0));
                        Values2[i + 1].Min = Basis.Tn.Value;
                        Values2[i + 1].Max = Basis.T11.Value;
                    }
                }
                catch
                {
                    if (Values2[i + 1].Value != defaultvalue[i + _t1_])
                    {
                        Values2[i + 1].Min = 0;
                        Values2[i + 1].Max = 150;
                        Values2[i + 1].SetValue_n(defaultvalue[i + _t1_]);
                        Values2[i + 1].Min = Basis.Tn.Value;
                        Values2[i + 1].Max = Basis.T11.Value;
                    }
                }
            if (Values2[7].Value != Basis.Tn.Value)
                Values2[7].SetValue_n(Basis.Tn.Value);
        }

        /// <summary>
        /// Built like Values1 from TO, with T21 at index 0, bounds Tn + 1 to T11, and indices 8 to
        /// 13 for the inner points.
        /// </summary>
        public virtual void CreateValue2()
        {
            Values2 = new List<FloatContent>();
            Values2.Add(Basis.T21);
            for (int i = 0; i < 6; i++)
                try
                {
                    FloatContent el = new FloatContent(
                        (float)Math.Round(TO(temperature[i + 1]), 0),
                        temperature[i + 1].ToString("f0"),
                        Basis.Tn.Value + 1, Basis.T11.Value, "{0:#0}",
                        (8 + i)
                        );
                    Values2.Add(el);
                }
                catch
                {

                    // The fallback caps the point at the matching Values1 value, so the second
                    // curve starts below the first.
                    FloatContent el = new FloatContent(
                                 defaultvalue[i + _t1_],
                                 keis[i + _t1_],
                                 Basis.Tn.Value + 1,
                                 Values1[i + 1].Value,
                                 "{0:#0.#}",
                                 indexarray++);
                    Values2.Add(el);
                }

            Values2.Add(Basis.Tn);
        }

        public List<DataPoint> Values { get; set; }

        public List<DataPoint> Valuesb { get; set; }

        public List<DataPoint> Values_2 { get; set; }

        public List<DataPoint> Values_2b { get; set; }

        /// <summary>
        /// Values1 and Values2 always hold eight entries after creation. The Point and point
        /// properties below index them directly.
        /// </summary>
        public List<FloatContent> Values1 { get; set; }

        public List<FloatContent> Values2 { get; set; }

        public object Mapper { get; set; }

        public object Mapper_2 { get; set; }

        #region График 1


        /// <summary>
        /// Assigning any of these properties replaces the list entry but does not move event
        /// subscriptions, so call Subscribe afterwards.
        /// </summary>
        public FloatContent Point0_0
        {
            get { return Values1[0]; }
            set { Values1[0] = value; OnPropertyChanged(() => Point0_0); }
        }

        public FloatContent Point0_1
        {
            get { return Values1[1]; }
            set { Values1[1] = value; OnPropertyChanged(() => Point0_1); }
        }

        public FloatContent Point0_2
        {
            get { return Values1[2]; }
            set { Values1[2] = value; OnPropertyChanged(() => Point0_2); }
        }

        public FloatContent Point0_3
        {
            get { return Values1[3]; }
            set { Values1[3] = value; OnPropertyChanged(() => Point0_3); }
        }

        public FloatContent Point0_4
        {
            get { return Values1[4]; }
            set { Values1[4] = value; OnPropertyChanged(() => Point0_4); }
        }

        public FloatContent Point0_5
        {
            get { return Values1[5]; }
            set { Values1[5] = value; OnPropertyChanged(() => Point0_5); }
        }

        public FloatContent Point0_6
        {
            get { return Values1[6]; }
            set { Values1[6] = value; OnPropertyChanged(() => Point0_6); }
        }

        public FloatContent Point0_7
        {
            get { return Values1[7]; }
            set { Values1[7] = value; OnPropertyChanged(() => Point0_7); }
        }
        #endregion


        #region График 2
        /// <summary>
        /// Values2 counterparts of the Point0 properties.
        /// </summary>
        public FloatContent point1_0
        {
            get { return Values2[0]; }
            set { Values2[0] = value; OnPropertyChanged(() => point1_0); }
        }

        public FloatContent point1_1
        {
            get { return Values2[1]; }
            set { Values2[1] = value; OnPropertyChanged(() => point1_1); }
        }

        public FloatContent point1_2
        {
            get { return Values2[2]; }
            set { Values2[2] = value; OnPropertyChanged(() => point1_2); }
        }

        public FloatContent point1_3
        {
            get { return Values2[3]; }
            set { Values2[3] = value; OnPropertyChanged(() => point1_3); }
        }

        public FloatContent point1_4
        {
            get { return Values2[4]; }
            set { Values2[4] = value; OnPropertyChanged(() => point1_4); }
        }

        public FloatContent point1_5
        {
            get { return Values2[5]; }
            set { Values2[5] = value; OnPropertyChanged(() => point1_5); }
        }

        public FloatContent point1_6
        {
            get { return Values2[6]; }
            set { Values2[6] = value; OnPropertyChanged(() => point1_6); }
        }

        public FloatContent point1_7
        {
            get { return Values2[7]; }
            set { Values2[7] = value; OnPropertyChanged(() => point1_7); }
        }
        #endregion

        #region Характерные температуры
        /// <summary>
        /// Tn_1 to Tn_6 map to Temteraturel[0] to Temteraturel[5], the breakpoints temperature[1]
        /// to temperature[6].
        /// </summary>
        public FloatContent Tn_1
        {
            get { return Temteraturel[0]; }
            set { Temteraturel[0] = value; OnPropertyChanged(() => Tn_1); }
        }

        public FloatContent Tn_2
        {
            get { return Temteraturel[1]; }
            set { Temteraturel[1] = value; OnPropertyChanged(() => Tn_2); }
        }

        public FloatContent Tn_3
        {
            get { return Temteraturel[2]; }
            set { Temteraturel[2] = value; OnPropertyChanged(() => Tn_3); }
        }

        public FloatContent Tn_4
        {
            get { return Temteraturel[3]; }
            set { Temteraturel[3] = value; OnPropertyChanged(() => Tn_4); }
        }

        public FloatContent Tn_5
        {
            get { return Temteraturel[4]; }
            set { Temteraturel[4] = value; OnPropertyChanged(() => Tn_5); }
        }

        public FloatContent Tn_6
        {
            get { return Temteraturel[5]; }
            set { Temteraturel[5] = value; OnPropertyChanged(() => Tn_6); }
        }

        public FloatContent Tn_7
        {
            get { return Temteraturel[6]; }
            set { Temteraturel[6] = value; OnPropertyChanged(() => Tn_7); }
        }



        #endregion

        /// <summary>
        /// Records the sender's error in its slot, then recomputes HasError from all slots.
        /// </summary>
        protected virtual void Item_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            IEXTContent item;
            try
            {
                item = (IEXTContent)sender;
                // A sender that is not an IEXTContent, or whose index is outside 0..23, is
                // ignored, but HasError is still recomputed.
                HASError_GZ[item.indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            }
            catch (Exception)
            {
            }
            HasError = hasitError();
        }

        /// <summary>
        /// Unlike Unchanged, this goes through the setters, so eHAS_Changed and eHAS_Error are
        /// raised with false. Child items keep their own state.
        /// </summary>
        public virtual void ClearFlag()
        {
            HasError = false;
            HasChanged = false;
            for (int i = 0; i < HASChanged_GZ.Length; i++)
            {
                HASChanged_GZ[i] = false;
                HASError_GZ[i] = false;
            }
        }

        public float[] temperature;

        /// <summary>
        /// Clears only slots 4 to 23, and both aggregates are then set to false even if slots 0 to
        /// 3 remain set.
        /// </summary>
        public virtual void ClearFlag_2()
        {
            HasError = false;
            HasChanged = false;
            for (int i = 4; i < HASChanged_GZ.Length; i++)
            {
                HASChanged_GZ[i] = false;
                HASError_GZ[i] = false;
            }
        }
        /// <summary>
        /// Changed-flag counterpart of Item_eHAS_Error, using the same slot index.
        /// </summary>
        protected virtual void Item_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            {
                IEXTContent item;
                try
                {
                    item = (IEXTContent)sender;
                    HASChanged_GZ[item.indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
                }
                catch (Exception)
                {
                }
            }
            HasChanged = isitchanged();
        }

        protected bool _HasChanged;
        /// <summary>
        /// The setter raises both notifications on every write, even when the value does not
        /// change.
        /// </summary>
        public bool HasChanged
        {
            get { return _HasChanged; }
            set
            {
                _HasChanged = value;
                {
                    eHAS_Changed?.Invoke(this, new ElementEventArgs(_HasChanged));
                    OnPropertyChanged(() => HasChanged);
                }
            }
        }
        protected bool _HasError;
        public bool HasError
        {
            get { return _HasError; }
            set
            {
                _HasError = value;
                {
                    eHAS_Error?.Invoke(this, new ElementEventArgs(_HasError));
                    OnPropertyChanged(() => HasError);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any slot is set, and false when all 24 are clear.
        /// </summary>
        protected bool isitchanged()
        {
            for (int i = 0; i < HASChanged_GZ.Length; i++)
            {
                if (HASChanged_GZ[i])
                {
                    return true;
                }
            }
            return false;
        }

        protected bool hasitError()
        {
            for (int i = 0; i < HASError_GZ.Length; i++)
            {
                if (HASError_GZ[i])
                {
                    return true;
                }
             }
            return false;
        }

        /// <summary>
        /// Detaches the handlers from Basis and from curve positions 1 to 6. Positions 0 and 7 are
        /// Basis's own objects.
        /// </summary>
        public virtual void Dispose()
        {
            Basis.eHAS_Changed-=Item_eHAS_Changed ;
            Basis.eHAS_Error-= Item_eHAS_Error;
            try
            {
                Basis.eHAS_Changed -= Basis_eHAS_Changed;
            }
            catch { }
            for (int i=1;i< Values1.Count()-1;i++)
            {
                Values1[i].eHAS_Changed-= Item_eHAS_Changed ;
                Values2[i].eHAS_Changed-= Item_eHAS_Changed ;
                Values1[i].eHAS_Changed -= Item1_eHAS_Changed;
                Values2[i].eHAS_Changed -= Item2_eHAS_Changed;
                Values1[i].eHAS_Error -= Item_eHAS_Error;
                Values2[i].eHAS_Error -= Item_eHAS_Error;


            }
        }

        /// <summary>
        /// Empty hook for changes in Values1; subclasses override it.
        /// </summary>
        protected virtual void Item1_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
        }

        /// <summary>
        /// For senders whose indexarray_2 is 6 to 10, revalidates the Values2 entry three positions
        /// lower; for example, index 8 revalidates Values2[5].
        /// </summary>
        protected virtual void Item2_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            var point =(FloatContent)sender;
            if(point.indexarray_2 >=6 && point.indexarray_2<11)
                Values2[point.indexarray_2 - 3].Validate();
        }
    }
}
