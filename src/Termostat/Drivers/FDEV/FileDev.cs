using System;
using Termostat.Common.channels.etc;
using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using ExtentionMethods;
using Termostat.units;
using Termostat.Common.Config.Descriptors.Device;
using Termostat.Common.Config.Settings;
using static Termostat.Common.Interfaces.IDeviceSetup;
using WPFExtentionMethods;
using static ExtentionMethods.THElpers;
using Unversal.Interfaces;

namespace Termostat.Drivers.FDEV
{
    public class FileDev : FDevBase
    {

        public override void OnCreate()
        {
            _CT = Termostat.Common.Interfaces.ConnectionType.File710;
        }

        public FileDev(Termostat.Common.Interfaces.IUniversalSettings __Settings) : base(__Settings)
        {


        }

        public override void LoadParams()
        {
            Filename = Singleton<Termostat.units.AppContext>.Instance.iuniversalSettings.Getbykey("FileDevSettings", "FileName");
            defaultFilename = Singleton<Termostat.units.AppContext>.Instance.iuniversalSettings.Getbykey("FileDevSettings", "FileName");
        }
    }



}
