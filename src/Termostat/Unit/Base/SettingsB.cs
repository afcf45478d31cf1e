/*
 * Base of the schema settings models: keeps one change flag and one error flag per item in
 * sHASChanged and sHASError, and folds each array into HasChanged or HasError. Item handlers write
 * to the slot given by the sender's indexarray_2. Subclasses build their content in OnCreate,
 * which the constructor calls before it reads SelectedId. They react to a schema switch through
 * onselectch (user choice) or onselectchL (schema read from the device).
 */
using Termostat.Common;
using Termostat.Common.DATA;
using Termostat.ContentClasess;
using UEventPools;

namespace Termostat.Unit.Base
{
    /// <summary>
    /// Настройки схемы: выбор схемы, признаки изменения и ошибки значений (по номерам indexarray_2), схема и график.
    /// </summary>
    /// <remarks>Два последних места таблиц признаков - схема и график.</remarks>
    public class SettingsB : BaseModel
    {
        public delegate void ContentErrorHandler(object sender, ElementEventArgs eventArgs);

        public event ContentErrorHandler eHAS_Error;

        protected IntContent _SelectedId;
        protected IntContent _Id;
        protected int indexarray;
        protected int tindex;
        protected bool[] sHASError;
        protected bool[] sHASChanged;
        protected Global data;
        protected bool afterstart;
        protected float[] defaultminvalue;
        protected float[] defaultmaxvalue;
        protected string[] defaultstrvalue;
        protected bool[] defaultboolvalue;
        protected bool _HasError;
        protected bool _HasChanged;
        private int _shownId;

        public SettingsB()
        {
            // OnCreate runs before any subclass constructor body, so it must assign _SelectedId on
            // its own; SelectedId.Value is read next and would throw if it were still null.
            OnCreate();
            onselectchL(SelectedId.Value);
            // Records the schema now shown, the reference SelectedId_eHAS_Changed compares against
            // to detect a real switch.
            _shownId = SelectedId.Value;
        }

        protected virtual void OnCreate()
        {
        }

        /// <summary>
        /// Выбранная схема.
        /// </summary>
        public IntContent SelectedId
        {
            get { return _SelectedId; }
            set { _SelectedId = value; OnPropertyChanged(() => SelectedId); }
        }

        /// <summary>
        /// Схема, прочитанная из прибора.
        /// </summary>
        public IntContent Id
        {
            get { return _Id; }
            set { _Id = value; OnPropertyChanged(() => Id); }
        }

        public bool HasError
        {
            get { return _HasError; }
            set
            {
                _HasError = value;
                OnPropertyChanged(() => HasError);
                // The error event fires on every assignment, even when the value is unchanged, and
                // carries the new state.
                eHAS_Error?.Invoke(this, new ElementEventArgs(value));
            }
        }

        public bool HasChanged
        {
            get { return _HasChanged; }
            set { _HasChanged = value; OnPropertyChanged(() => HasChanged); }
        }

        /// <summary>
        /// Пределы, назначения и включение датчиков ДТ1..ДТ4 до выбора схемы (схема 1).
        /// </summary>
        protected void createdeafult()
        {
            defaultminvalue = new float[] { 30, 20, 15, -30 };
            defaultmaxvalue = new float[] { 95, 70, 30, 10 };
            defaultstrvalue = new string[4];
            defaultboolvalue = new bool[4];
            for (int i = 0; i < 4; i++)
            {
                // Defaults come from schema 1: its IKs entries 1 to 4 fill array slots 0 to 3, so
                // data must be assigned before this is called.
                defaultstrvalue[i] = data.Shemas[1].IKs[i + 1].Text;
                defaultboolvalue[i] = data.Shemas[1].IKs[i + 1].isEnabled;
            }
        }

        public virtual bool HasCfg1Changed()
        {
            return HasChanged;
        }

        public virtual bool HasCfg2Changed()
        {
            return HasChanged;
        }

        public virtual void Unchanged()
        {
        }

        public virtual void Update()
        {
        }

        protected virtual void ClearHistory()
        {
        }

        /// <summary>
        /// Пользователь выбрал схему value вместо prev.
        /// </summary>
        protected virtual void onselectch(int value, int prev)
        {
        }

        /// <summary>
        /// Схема value прочитана из прибора (файла).
        /// </summary>
        public virtual void onselectchL(int value)
        {
        }

        public void SUbselectedId()
        {
            // Unsubscribing first prevents a double subscription. The shown schema is also
            // re-synced, so a value loaded while unsubscribed does not count as a switch.
            UnSUbselectedId();
            _shownId = SelectedId.Value;
            SelectedId.eHAS_Changed += SelectedId_eHAS_Changed;
        }

        public void UnSUbselectedId()
        {
            SelectedId.eHAS_Changed -= SelectedId_eHAS_Changed;
        }

        protected void SelectedId_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            // The change flag is stored before the switch test, so the HasChanged computed below
            // already includes it.
            sHASChanged[SelectedId.indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            int prev = _shownId;
            _shownId = SelectedId.Value;
            // onselectch fires only on a real switch: with schema 1 shown and 3 chosen it gets (3,
            // 1), and a repeated event with 3 does not call it again.
            if (prev != _shownId)
                onselectch(_shownId, prev);
            HasChanged = isitchanged();
        }

        protected void SelectedId_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            item_eHAS_Error(sender, eventArgs);
        }

        protected void item_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            // sender must implement IEXTContent; its indexarray_2 picks the slot, so two items
            // with the same number share one flag.
            sHASError[((IEXTContent)sender).indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasError = hasitError();
        }

        protected virtual void item_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            sHASChanged[((IEXTContent)sender).indexarray_2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasChanged = isitchanged();
        }

        protected void SelectShema_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            // The selector always writes slot Length - 2, whatever its own number is; the graph
            // handlers below write slot Length - 1.
            sHASChanged[sHASChanged.Length - 2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasChanged = isitchanged();
        }

        protected void SelectShema_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            sHASError[sHASError.Length - 2] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasError = hasitError();
        }

        protected void _Graph_eHAS_Changed(object sender, ElementEventArgs eventArgs)
        {
            sHASChanged[sHASChanged.Length - 1] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasChanged = isitchanged();
        }

        protected void _Graph_eHAS_Error(object sender, ElementEventArgs eventArgs)
        {
            sHASError[sHASError.Length - 1] = ElementEventArgs.GetBoolValueFromEventArg(eventArgs);
            HasError = hasitError();
        }

        protected bool isitchanged()
        {
            // True as soon as any slot is set: flags {false, true, false} give true, while an
            // all-false or empty array gives false.
            return System.Array.IndexOf(sHASChanged, true) >= 0;
        }

        protected bool hasitError()
        {
            return System.Array.IndexOf(sHASError, true) >= 0;
        }
    }
}
