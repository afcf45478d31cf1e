/*
 * Lists the jobs a driver's background worker can run; the chosen member is passed as the worker
 * argument.
 */
namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Задание фонового процесса драйвера.
    /// </summary>
    /// <remarks>
    /// Номера *Copy_To заданы: DriverPCU.Fcopyarh открывает файл архива (int)тип-3 (100, 104, 105)
    /// и пересоздает его по (int)тип-13 (90, 94, 95).
    /// </remarks>
    public enum WorkProc_Type
    {
        /// <summary>
        /// Members without explicit values count from 0 in declaration order up to GetID_Info at
        /// 52. They stay below the fixed 103, 107 and 108, so no two members share a value.
        /// Inserting a member shifts every later number.
        /// </summary>
        Copy_To,
        ReadHourArhiv,
        ReadHourArhivFromDev,
        ReadJASArhivFromDev,
        AdmEventsArchiv,
        SysSettigs,
        SysSettigs_tmp,
        SettingsLoad,
        LoadDefaultSettings,
        DevReadNS,
        FileReadNS,
        DevReadWithBorderNS,
        FileReadWithBorderNS,
        ReadNSDevRange,
        ReadNSFileRange,
        DevReadJAS,
        FileReadJAS,
        DevReadWithBorderJAS,
        FileReadWithBorderJAS,
        ReadJASDevRange,
        ReadJASFileRange,
        DevReadHour,
        FileReadHour,
        DevReadWithBorderHour,
        FileReadWithBorderHour,
        ReadHourDevRange,
        ReadHourFileRange,
        TimePress,
        CMD2,
        CMD2_ext,
        CMD16,
        CMD17,
        CMD18,
        CMD20,
        CMD21,
        CMD22,
        CMD33,
        CMD60,
        CMD61,
        CMD66,
        GetCalibratePoint,
        GetFlag,
        GetCurValue,
        GetFCurValue,
        GetRCurValue,
        GetCurTime,
        SetCurTime,
        SyncCurTime,
        SaveToDev,
        SetConnectParamToDev,
        SaveToFile,
        CreateParam,
        GetID_Info,
        /// <summary>
        /// Traced through the remark above: HourCopy_To opens file 103-3 = 100 and recreates file
        /// 103-13 = 90.
        /// </summary>
        HourCopy_To = 103,
        NSCopy_To = 107,
        JASCopy_To = 108
    }
}
