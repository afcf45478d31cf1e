/*
 * Loads and saves settings, either all at once or one keyed section at a time. Each load comes as
 * an IUniversalSettings-returning and a bool-returning pair, and Save and SaveSection each have an
 * overload with and without a settings argument.
 */
namespace Termostat.Common.Interfaces
{
    /// <summary>
    ///  Реагент на межуровневый стык Settings - BinSettings.
    /// </summary>
    public interface ISettings
    {
        IUniversalSettings Loadall();
        bool LoadAll();
        IUniversalSettings Loadsection(string Key);
        bool LoadSection(string Key);
        IUniversalSettings Loadsection(string Key, object param);
        bool LoadSection(string Key, object param);
        bool Save(IUniversalSettings _BaseDictionary);
        bool Save();
        bool SaveSection(IUniversalSettings _BaseDictionary, string Key, object param);
        bool SaveSection(string Key, object param);
        IUniversalSettings Base { get; set; }
    }

}
