// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Conversion helpers for values coming from the database (DataRow cells, scalar results: DBNull/null aware),
    /// configuration strings and a few formatting helpers.
    /// </summary>
    public static class CommonHelper
    {
        private static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        private static bool IsBlank(object value)
        {
            return IsNull(value) || (value is string s && s.Trim().Length == 0);
        }

        #region SafeParse

        /// <summary>
        /// Converts <paramref name="value"/> (a string or a database scalar) to <typeparamref name="T"/> with the type's
        /// converter and the invariant culture; returns <paramref name="defaultValue"/> on null/DBNull/empty/invalid input.
        /// </summary>
        public static T SafeParse<T>(object value, T defaultValue)
        {
            object converted;
            return TryConvert(value, typeof(T), out converted) ? (T)converted : defaultValue;
        }

        /// <summary>
        /// Like <see cref="SafeParse{T}"/> for a nullable target type (e.g. <c>int?</c>): the value is parsed as the
        /// underlying type; null/empty/invalid input gives <paramref name="defaultValue"/>.
        /// </summary>
        public static T SafeParseNullable<T>(object value, T defaultValue)
        {
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object converted;
            return TryConvert(value, target, out converted) ? (T)converted : defaultValue;
        }

        private static bool TryConvert(object value, Type target, out object result)
        {
            result = null;
            if (IsBlank(value))
            {
                return false;
            }

            Type underlying = Nullable.GetUnderlyingType(target) ?? target;
            try
            {
                if (underlying.IsInstanceOfType(value))
                {
                    result = value;
                    return true;
                }

                if (value is string text)
                {
                    text = text.Trim();
                    if (underlying.IsEnum)
                    {
                        result = Enum.Parse(underlying, text, true);
                        return true;
                    }

                    TypeConverter converter = TypeDescriptor.GetConverter(underlying);
                    if (!converter.CanConvertFrom(typeof(string)))
                    {
                        return false;
                    }

                    result = converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
                    return result != null;
                }

                if (underlying.IsEnum)
                {
                    result = Enum.ToObject(underlying, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return true;
                }

                if (underlying == typeof(Guid))
                {
                    result = new Guid(value.ToString());
                    return true;
                }

                result = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        #endregion

        #region database value getters

        /// <summary>Integer value of <paramref name="value"/>, null for null/DBNull/not convertible.</summary>
        public static int? GetInt(object value)
        {
            object converted;
            return TryConvert(value, typeof(int), out converted) ? (int?)converted : null;
        }

        /// <summary>Integer value of <paramref name="value"/>, <paramref name="defaultValue"/> for null/DBNull/not convertible.</summary>
        public static int GetInt(object value, int defaultValue)
        {
            return GetInt(value) ?? defaultValue;
        }

        /// <summary>Boolean value (accepts bool, numbers: 0 = false, "true"/"false", "1"/"0"); false when not convertible.</summary>
        public static bool GetBool(object value)
        {
            return GetBool(value, false);
        }

        public static bool GetBool(object value, bool defaultValue)
        {
            if (IsBlank(value))
            {
                return defaultValue;
            }

            if (value is bool b)
            {
                return b;
            }

            string text = value.ToString().Trim();
            bool parsed;
            if (bool.TryParse(text, out parsed))
            {
                return parsed;
            }

            decimal number;
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }

            return defaultValue;
        }

        /// <summary>Guid value of <paramref name="value"/> (Guid or its string form), <see cref="Guid.Empty"/> when absent/invalid.</summary>
        public static Guid GetGuid(object value)
        {
            return GetGuid(value, Guid.Empty);
        }

        public static Guid GetGuid(object value, Guid defaultValue)
        {
            return GetGuidNullable(value) ?? defaultValue;
        }

        /// <summary>Guid value of <paramref name="value"/>, null when absent/invalid.</summary>
        public static Guid? GetGuidNullable(object value)
        {
            if (IsBlank(value))
            {
                return null;
            }

            if (value is Guid g)
            {
                return g;
            }

            if (value is byte[] bytes && bytes.Length == 16)
            {
                return new Guid(bytes);
            }

            Guid parsed;
            return Guid.TryParse(value.ToString().Trim(), out parsed) ? parsed : (Guid?)null;
        }

        /// <summary>Date value of <paramref name="value"/> (DateTime or a date string), null when absent/invalid.</summary>
        public static DateTime? GetDate(object value)
        {
            if (IsBlank(value))
            {
                return null;
            }

            if (value is DateTime d)
            {
                return d;
            }

            if (value is DateTimeOffset dto)
            {
                return dto.DateTime;
            }

            DateTime parsed;
            string text = value.ToString().Trim();
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed;
            }

            return null;
        }

        /// <summary>Date value of the column <paramref name="columnName"/> of <paramref name="row"/>; null when the row/column is missing or the cell is DBNull.</summary>
        public static DateTime? GetDate(DataRow row, string columnName)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            return GetDate(row[columnName]);
        }

        /// <summary>A date returned by SQL (scalar result): null for null/DBNull and for values at or below SQL's minimum date.</summary>
        public static DateTime? GetSqlDate(object value)
        {
            DateTime? date = GetDate(value);
            if (date.HasValue && date.Value <= System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                return null;
            }

            return date;
        }

        /// <summary>Decimal value of <paramref name="value"/>, null when absent/invalid.</summary>
        public static decimal? GetDecimal(object value)
        {
            object converted;
            return TryConvert(value, typeof(decimal), out converted) ? (decimal?)converted : null;
        }

        /// <summary>Double value of <paramref name="value"/>, null when absent/invalid.</summary>
        public static double? GetDouble(object value)
        {
            object converted;
            return TryConvert(value, typeof(double), out converted) ? (double?)converted : null;
        }

        /// <summary>null for the type's default value (e.g. <see cref="Guid.Empty"/>), the value otherwise.</summary>
        public static T? MakeNullable<T>(T value) where T : struct
        {
            return EqualityComparer<T>.Default.Equals(value, default(T)) ? (T?)null : value;
        }

        #endregion

        #region enums

        /// <summary>Parses the enum name (or number) <paramref name="value"/>; throws like <see cref="Enum.Parse(Type, string, bool)"/> when invalid.</summary>
        public static T ParseEnum<T>(string value, bool ignoreCase) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>Enum value of <paramref name="value"/> (a name or a number, e.g. from a DataRow), <paramref name="defaultValue"/> when absent/undefined.</summary>
        public static T ParseEnum<T>(object value, T defaultValue) where T : struct
        {
            T result;
            return TryParseEnum(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Converts <paramref name="value"/> (a name, a number or a value of another enum, matched by name) to the enum
        /// <typeparamref name="T"/>; only defined values succeed. On failure <paramref name="result"/> is default(T).
        /// </summary>
        public static bool TryParseEnum<T>(object value, out T result) where T : struct
        {
            result = default(T);
            if (IsBlank(value))
            {
                return false;
            }

            string text = value is Enum ? value.ToString() : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            T parsed;
            if (Enum.TryParse(text, true, out parsed) && Enum.IsDefined(typeof(T), parsed))
            {
                result = parsed;
                return true;
            }

            return false;
        }

        #endregion

        #region dates

        /// <summary>The last second of the day of <paramref name="date"/> (23:59:59), i.e. just before the next day's midnight.</summary>
        public static DateTime GetDateTimeBeforeNextDayMidnight(DateTime date)
        {
            return date.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// <paramref name="date"/> moved by <paramref name="bufferDays"/> days in the direction <paramref name="direction"/>
        /// (-1: before, 1: after); no buffer gives the date itself.
        /// </summary>
        public static DateTime GetDateWithBuffer(DateTime date, int? bufferDays, int direction)
        {
            if (!bufferDays.HasValue || bufferDays.Value == 0)
            {
                return date;
            }

            return date.AddDays(Math.Sign(direction) * Math.Abs(bufferDays.Value));
        }

        #endregion

        #region formatting

        /// <summary>
        /// Formats a duration as hours and minutes ("h:mm").
        /// <paramref name="valueInMinutes"/>: true when <paramref name="duration"/> is in minutes, false when it is in
        /// seconds (then the seconds are shown too: "h:mm:ss"). Negative durations get a leading "-".
        /// </summary>
        public static string GetDurationString(int duration, bool valueInMinutes)
        {
            string sign = duration < 0 ? "-" : string.Empty;
            long abs = Math.Abs((long)duration);
            if (valueInMinutes)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}", sign, abs / 60, abs % 60);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}", sign, abs / 3600, (abs / 60) % 60, abs % 60);
        }

        /// <summary>The amount with two decimals and the group/decimal separators of <paramref name="culture"/>.</summary>
        public static string DecimalToStringRegional(decimal value, CultureInfo culture)
        {
            return value.ToString("N2", culture ?? CultureInfo.CurrentCulture);
        }

        // not allowed in Windows file names (besides the control characters)
        private const string InvalidFileNameChars = "\\/:*?\"<>|";

        /// <summary>Replaces the characters that are not allowed in (Windows) file names, path separators included, with '_'.</summary>
        public static string CleanFilenameString(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                sb.Append(c < 32 || InvalidFileNameChars.IndexOf(c) >= 0 ? '_' : c);
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Rounds the values (shares of <paramref name="total"/>, e.g. percentages of 100) to <paramref name="decimals"/>
        /// decimals so that the rounded values add up exactly to <paramref name="total"/> (largest remainder method).
        /// Values that do not add up to the total are first scaled to it; all-zero input is returned rounded.
        /// </summary>
        public static List<decimal> GetPerfectRoundingPercentages(List<decimal> values, decimal total, int decimals = 0)
        {
            if (values == null || values.Count == 0)
            {
                return new List<decimal>();
            }

            decimal sum = values.Sum();
            if (sum <= 0)
            {
                return values.Select(v => Math.Round(v, decimals, MidpointRounding.AwayFromZero)).ToList();
            }

            decimal unit = 1m;
            for (int i = 0; i < decimals; i++)
            {
                unit /= 10m;
            }

            decimal[] scaled = values.Select(v => v * total / sum).ToArray();
            decimal[] result = scaled.Select(v => Math.Floor(v / unit) * unit).ToArray();
            int missingUnits = (int)Math.Round((total - result.Sum()) / unit);

            IEnumerable<int> byRemainder = Enumerable.Range(0, scaled.Length)
                .OrderByDescending(i => scaled[i] - result[i])
                .ThenBy(i => i);
            foreach (int index in byRemainder.Take(Math.Max(0, Math.Min(missingUnits, scaled.Length))))
            {
                result[index] += unit;
            }

            return result.ToList();
        }

        #endregion
    }
}
