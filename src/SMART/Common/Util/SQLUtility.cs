using System;
using System.Globalization;

namespace SMART.Common.Util
{
    /// <summary>
    /// SQL literals for values written into statements.
    /// </summary>
    public static class SQLUtility
    {
        /// <summary>
        /// A quoted string with its quotes doubled; null gives NULL.
        /// </summary>
        public static string getString(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        public static string getInteger(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ISO 8601 with the T, which SQL Server reads the same whatever its language and date
        /// format settings.
        /// </summary>
        public static string getDateTime(DateTime value)
        {
            return "'" + value.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }
    }
}
