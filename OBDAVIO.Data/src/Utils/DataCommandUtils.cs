/*
 * Builds a single text for a SqlCommand: its CommandText followed by "Param: name = value,  " for
 * each parameter whose Value is not null; a DBNull value is still listed, with empty text.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace OBDAVIO.Data.Utils
{
    public static class DataCommandUtils
    {
        public static string strGetCommandWithParameters(SqlCommand sqlCmd)
        {
            return sqlCmd.Parameters.Cast<SqlParameter>()
                            .Where(p => p != null)
                            .Where(p => p.Value != null)
                            .Select(p => string.Format("Param: {0} = {1},  ", p.ParameterName, p.Value.ToString()))
                            .Aggregate(sqlCmd.CommandText, (current, parameter) => current + parameter);
        }
    }
}
