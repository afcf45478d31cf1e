using System.Collections.Concurrent;

namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Интерфейс  настроек программы 
    /// </summary>
    public interface IUniversalSettings
    {
        /// <summary>
        /// Основное хранилище сеттингера 
        /// </summary>
        ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Base { get; set; }

        /// <summary>
        /// Возвращает true если экземпляр класса не заполнен настройками в полной мере, иначе - false
        /// </summary>
        /// <returns>True если экземпляр класса не заполнен настройками в полной мере, иначе - false.</returns>
        bool IsNull();

        /// <summary>
        /// This is the section-level counterpart of IsNull. Base holds two levels: section name,
        /// then key, then a string value. ConcurrentDictionary makes each single read or write
        /// thread-safe, but a check followed by a set across both levels is not atomic.
        /// </summary>
        bool IsNullSection(string key);
        

        /// <summary>
        /// Суть есть ключ
        /// </summary>
        /// <param name="_section"></param>
        /// <param name="_key"></param>
        /// <returns></returns>
        string Getbykey(string _section, string _key);

        /// <summary>
        /// Задает знаачение для опрделенной секции и ключа в ней
        /// </summary>
        bool setbykeyinsection(string _section, string _key, string value);


        /// <summary>
        /// Сущность есть ключ в ключе.
        /// </summary>
        /// Задает знаачение
        bool Setbykey(string _section, string _key, string value);

        /// <summary>
        /// Удаляет параметр
        /// </summary>
        bool DelElement(string _section, string _key);

        /// <summary>
        /// Очищает определенную секцию
        /// </summary>
        /// <param name="key"></param>
        bool ClearSection(string key);

        /// <summary>
        /// Полностью очищает все.
        /// </summary>
        bool ClearAll();

        /// <summary>
        /// Читает целое число из секции.
        /// </summary>
        long GetLongExFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает вещественное число одинарной точности.
        /// </summary>
        float GetFloatFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает вещественное число одинарной точности.
        /// </summary>
        float GetFloatExFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает вещественное число двойной точности.
        /// </summary>
        double GetDoubleFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает вещественное число двойной точности.
        /// </summary>
        double GetDoubleExFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает целое число из секции.
        /// </summary>
        int GetIntFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает целое число из секции.
        /// </summary>
        int GetIntExFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает булево значение из секции.
        /// <remarks>Возвращаемое значение можно интерпретировать так-true-отказобезопасный,false-опасный</remarks>
        /// </summary>
        bool GetBoolFromSettings(string _section, string _Name);

        /// <summary>
        /// Читает булево значение из секции.
        /// <remarks>Возвращаемое значение можно интерпретировать так-true-отказобезопасный,false-опасный</remarks>
        /// </summary>
        bool GetBoolExFromSettings(string _section, string _Name);

    }

}
