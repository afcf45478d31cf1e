using System;
using System.Reflection;

namespace Termostat.Common.DATA
{
    /// <summary>
    /// Образ настроек ТМ-710 в общей раскладке (548 байт) - то, что модель AllSettings читает и пишет.
    /// </summary>
    public class AllSettingsL : AllSettingsBaseL
    {
        /// <summary>
        /// Копирует общие поля образа любого варианта (массивы - копиями).
        /// </summary>
        public void Copy(AllSettingsBaseL from)
        {
            foreach (FieldInfo field in typeof(AllSettingsBaseL).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(from);
                field.SetValue(this, value is Array array ? array.Clone() : value);
            }
        }
    }
}
