namespace Termostat.Common
{
    /// <summary>
    /// Специальный внутренний класс, содержащий константы приложения.
    /// </summary>
    public static class Constants
    {
        /// <summary> Основное имя приложения.</summary>
        public const string PONAME = "Термостат_v5";
        /// <summary>
        /// Both are bare folder names with no path separator.
        /// </summary>
        public const string defaultFolderName = "WorkPlace";
        public const string defaultFolderName_2 = "Save";
    }
}
