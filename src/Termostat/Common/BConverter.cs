using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Termostat.Common
{
    /// <summary>
    /// Преобразования данных прибора.
    /// </summary>
    public static class BConverter
    {
        /// <summary>
        /// true, если буфер стерт (все байты 0xFF), пуст или отсутствует.
        /// </summary>
        public static bool HasFF(byte[] value)
        {
            if (value == null || value.Length == 0) return true;
            foreach (byte b in value)
                if (b != 0xFF) return false;
            return true;
        }

        /// <summary>
        /// Значение бита номер bit.
        /// </summary>
        public static bool GetBit(this uint value, int bit)
        {
            return ((value >> bit) & 1) == 1;
        }

        /// <summary>
        /// Время прибора из struct tm (int32: sec, min, hour, mday, mon 0-11, year-1900, ...), начиная с index.
        /// </summary>
        public static DateTime getcurentDtime1(this byte[] value, int index)
        {
            return new DateTime(BitConverter.ToInt32(value, index + 20) + 1900, BitConverter.ToInt32(value, index + 16) + 1,
                BitConverter.ToInt32(value, index + 12), BitConverter.ToInt32(value, index + 8),
                BitConverter.ToInt32(value, index + 4), BitConverter.ToInt32(value, index));
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> value)
        {
            return new ObservableCollection<T>(value);
        }

        public static ReadOnlyObservableCollection<T> ToRObservableCollection<T>(this IEnumerable<T> value)
        {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(value));
        }
    }
}
