/*
 * Holds the scheme settings: one ShemaOld with four IK sensor items, a GraphzOld, and the selected
 * scheme number, with scheme data pushed in from data.Shemas. OnCreate builds and wires
 * everything. onselectch handles a switch made through SelectedId, onselectchL handles a load, and
 * Update re-raises the bindings.
 */
using System.Collections.Generic;
using Termostat.Common.DATA;
using Termostat.ContentClasess;
using Termostat.units;
using Termostat.Unit.Base;
using Termostat.Models.Old;

namespace Termostat.Unit.Old
{ 
    public class SettingsOld : SettingsB
    {
        protected ShemaOld _SelectShema;


        public List<ShemaOld> ShemasList { get; set; }


        public ShemaOld SelectShema
        {
            get
            {
                return _SelectShema;
            }

            set
            {
                _SelectShema = value;

                OnPropertyChanged(() => SelectShema);
            }
        }


        public SettingsOld()
        {
        }

        protected GraphzOld _Graph;
        public GraphzOld Graph
        {
            get { return _Graph; }
            set { _Graph = value; OnPropertyChanged(() => Graph); }
        }

        /// <summary>
        /// Список выбора схем (каталог ТМ-710).
        /// </summary>
        public Dictionary<int, DlShema> ShemsCollections { get; private set; }

        /// <summary>
        /// Схема, датчики ДТ1..ДТ4 и график, как у настроек ТМ-710 (Settings.OnCreate).
        /// </summary>
        protected override void OnCreate()
        {
            // The per-item error and change arrays have 30 entries each, and Unchanged clears them
            // all.
            sHASError = new bool[30];
            sHASChanged = new bool[30];
            data = new Global();
            ShemsCollections = data.ConvertTODlShemaDict();
            SelectShema = new ShemaOld();
            Id = new IntContent(0, "Схема", 30);
            // SelectedId starts at 1 and takes the running index. Each IK is then handed the
            // counter, which advances by 3, so starting from k, SelectedId takes k and the four
            // IKs start at k+1, k+4, k+7 and k+10.
            SelectedId = new IntContent(1, "Схема", indexarray++);
            SelectedId.OnlyOneStep = true;
            SelectedId.eHAS_Error += SelectedId_eHAS_Error;
            SelectedId.eHAS_Changed += SelectedId_eHAS_Changed;
            for (int i = 0; i < 4; i++)
            {
                IK ik = SelectShema.IKs[i] = new IK(indexarray);
                indexarray += 3;
                ik.Min.eHAS_Error += item_eHAS_Error;
                ik.Min.eHAS_Changed += item_eHAS_Changed;
                ik.Max.eHAS_Error += item_eHAS_Error;
                ik.Max.eHAS_Changed += item_eHAS_Changed;
                ik.IsEnabled.eHAS_Error += item_eHAS_Error;
                ik.IsEnabled.eHAS_Changed += item_eHAS_Changed;
            }
            // The graph is assigned through its field, so no property change is raised during
            // creation.
            _Graph = new GraphzOld();
            _Graph.eHAS_Changed += _Graph_eHAS_Changed;
            _Graph.eHAS_Error += _Graph_eHAS_Error;
            SelectShema.subscribe();
            SelectShema.eHAS_Changed += SelectShema_eHAS_Changed;
            SelectShema.eHAS_Error += SelectShema_eHAS_Error;
        }

        public override bool HasCfg1Changed()
        {
            // Both config checks include SelectedId.HasChanged, so switching scheme marks both
            // blocks as changed.
            return SelectedId.HasChanged || SelectShema.HasEnabledCh() || Graph.HasChanged;
        }

        public override bool HasCfg2Changed()
        {
            return SelectedId.HasChanged || SelectShema.HasTMaxMinCh() || SelectShema.HasCoefCh();
        }

        public override void Unchanged()
        {
            SelectShema.Unchanged();
            _Graph.Unchanged();
            System.Array.Clear(sHASError);
            System.Array.Clear(sHASChanged);
            _HasError = false;
            _HasChanged = false;
            OnPropertyChanged(() => HasError);
            OnPropertyChanged(() => HasChanged);
        }

        protected override void onselectch(int value, int prev)
        {
            // Scheme number 0 pushes nothing and only raises the SelectedId notification.
            // Otherwise the scheme is unsubscribed while the entry and the previous number are
            // pushed in, and it is subscribed again after Update.
            if (value != 0)
            {
                SelectShema.Unsubscribe();
                SelectShema.Push(data.Shemas[value], prev);
                Update();
                SelectShema.subscribe();
            }
            OnPropertyChanged(() => SelectedId);
        }

        public override void onselectchL(int value)
        {
            // Unlike onselectch, this neither unsubscribes nor raises the SelectedId notification;
            // FromLigth_2 unsubscribes and resubscribes around the call.
            if (value != 0)
            {
                SelectShema.Push(data.Shemas[value]);
                Update();
            }
        }

        public override void Update()
        {
            OnPropertyChanged(() => Graph);
            OnPropertyChanged(() => SelectShema);
            SelectShema.Update();
        }

    }

   
}
