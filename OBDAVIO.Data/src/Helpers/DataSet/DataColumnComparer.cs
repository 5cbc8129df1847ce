/*
 * Orders DataColumn objects by column name, ignoring case: both names are lowercased with the
 * invariant culture before CompareTo, so "ID" and "id" compare as 0.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace OBDAVIO.Data.Helpers.DataSet
{
    /// <remarks>
    /// modalità confronto: NON case sensitive
    /// </remarks>
    public class DataColumnComparer : IComparer<DataColumn>
    {
        public int Compare(DataColumn dc1, DataColumn dc2)
        {
            return CompareColumns(dc1, dc2);
        }

        public static int CompareColumns(DataColumn dc1, DataColumn dc2)
        {
            return dc1.ColumnName.ToLowerInvariant().CompareTo(dc2.ColumnName.ToLowerInvariant());
        }
    }
}
