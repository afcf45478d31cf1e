using System.Collections.Generic;
using Termostat.ContentClasess.Graphics;
using Termostat.ContentClasess.IDSubs;
using Termostat.ContentClasess;
using Termostat.UIWorkLogic.ViewModels;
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
            SelectShema = new ShemaOld();

        }

    }

   
}
