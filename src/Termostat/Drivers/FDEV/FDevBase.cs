using Termostat.Common.Interfaces;
using Termostat.Interfaces;
using Termostat.Win;

namespace Termostat.Drivers.FDEV
{
    /// <summary>
    /// Устройство-файл: имя файла прибора и тип подключения.
    /// </summary>
    public class FDevBase : IDev
    {
        protected ConnectionType _CT;

        public FDevBase(IUniversalSettings __Settings)
        {
            Settings = __Settings;
            OnCreate();
            LoadParams();
        }

        public ConnectionType CT { get => _CT; set => _CT = value; }
        public IUniversalSettings Settings { get; set; }
        public string Filename { get; set; }
        public string defaultFilename { get; set; }

        public virtual void OnCreate()
        {
        }

        public virtual void LoadParams()
        {
        }

        /// <summary>
        /// Выбор файла прибора (окно), имя сохраняется в настройках.
        /// </summary>
        public bool SetConectSettings()
        {
            if (new ConnectFileSettingsWindow().ShowDialog() != true) return false;
            LoadParams();
            return true;
        }

        /// <summary>
        /// Имя файла из настроек без окна.
        /// </summary>
        public bool SetConectSettings_()
        {
            LoadParams();
            return !string.IsNullOrEmpty(Filename);
        }

        public void Dispose()
        {
        }
    }
}
