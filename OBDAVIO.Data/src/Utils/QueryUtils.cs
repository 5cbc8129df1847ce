/*
 * Builds new tables holding only the distinct values of one or several columns of a source table,
 * with the source columns' types. The single-column form sorts the rows by that column and adds a
 * value only when it differs from the last one added; the multi-column form keys each row by its
 * values' text and keeps the first row for each key, in source order.
 */
using System.Data;
using System.Linq;
using System.Text;

namespace OBDAVIO.Data.Utils
{
    public static class QueryUtils
    {
        public static DataTable SelectDistinct(DataTable SourceTable, string FieldName)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(FieldName, SourceTable.Columns[FieldName].DataType);

            object LastValue = null;
            // Sorting by the field puts equal values next to each other, so comparing with the
            // previous value is enough: values 3, 1, 3 sort to 1, 3, 3 and yield 1 and 3.
            DataRow[] dr = SourceTable.Select("", FieldName);

            foreach (DataRow row in dr)
            {
                if (LastValue == null || !(DataCompareUtils.AreEqual(LastValue, row[FieldName])))
                {
                    LastValue = row[FieldName];
                    dt.Rows.Add(new object[] { LastValue });
                }
            }
            return dt;
        }

        public static DataTable SelectDistinct(DataTable pOriginalTable, string[] pColumnNames)
        {
            DataTable lReturn = new DataTable();
            int numColumns = pColumnNames.Length;

            for (int i = 0; i < numColumns; i++)
            {
                lReturn.Columns.Add(pColumnNames[i], pOriginalTable.Columns[pColumnNames[i]].DataType);
            }

            System.Collections.Hashtable lColumnValues = new System.Collections.Hashtable();

            foreach (DataRow lSourceRow in pOriginalTable.Rows)
            {
                System.Text.StringBuilder lBuiltString = new System.Text.StringBuilder();
                DataRow lNewRow = lReturn.NewRow();

                for (int i = 0; i < numColumns; i++)
                {
                    // Each value is preceded by its length, so "1","23" and "12","3" give
                    // different keys.
                    string lValue = lSourceRow[pColumnNames[i]].ToString();
                    lBuiltString.Append(lValue.Length).Append(':').Append(lValue);
                    lNewRow[pColumnNames[i]] = lSourceRow[pColumnNames[i]];
                }

                // Keys compare text, so DBNull and an empty string both give "0:" and rows
                // differing only in that way count as the same.
                if (!lColumnValues.ContainsKey(lBuiltString.ToString()))
                {
                    lColumnValues.Add(lBuiltString.ToString(), null);
                    lReturn.Rows.Add(lNewRow);
                }
            }
            return lReturn;
        }
    }
}
