/*
 * Converts raw database values without throwing on missing data: null or DBNull give null,
 * DateTime.MinValue or a space, and date text that fails to parse also gives DateTime.MinValue.
 */
#region

using System;

#endregion

namespace OBDAVIO.Data.Utils
{
    public static class DataSetConverterUtils
    {
        public static string ToString(object dbValue)
        {
            if (dbValue == null || dbValue == DBNull.Value) return null;
            return dbValue.ToString();
        }

        public static DateTime ToDateTime(object dbValue)
        {
            if (dbValue == null || dbValue == DBNull.Value) return DateTime.MinValue;
            else
            {
                DateTime dt;
                // TryParse without a format provider reads the text with the current culture's
                // date rules.
                if (DateTime.TryParse(dbValue.ToString(), out dt))
                    return dt;
                else
                    return DateTime.MinValue;
            }
        }

        public static char ToChar(object dbValue)
        {
            if (dbValue == null || dbValue == DBNull.Value) return ' ';
            string text = dbValue.ToString();
            // Only the first character is kept, e.g. "abc" gives 'a'; empty text gives a space.
            return text.Length > 0 ? text[0] : ' ';
        }
    }
}
