using System;

namespace SMART.Common.Util
{
    /// <summary>
    /// Lenient conversions of database values: what cannot be read gives the type's default.
    /// </summary>
    public static class ValidationUtility
    {
        public static int ToInteger(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }

        /// <summary>
        /// Null and DBNull give an empty string.
        /// </summary>
        public static string ToString(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public static DateTime ToDateTime(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result) ? result : default(DateTime);
        }

        /// <summary>
        /// True for "Y" in either case, false for anything else.
        /// </summary>
        public static bool ToY_NBool(string value)
        {
            return string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase);
        }

        public static string TruncateString(string value, int maxLength)
        {
            return value != null && value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }
    }
}
