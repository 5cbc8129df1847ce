/*
 * Matches DataColumns by ColumnName alone, using ordinal, case-sensitive string equality, so
 * columns of different tables pair by name; IntersectColumns and CompareColumns use it by default.
 */
using System.Collections.Generic;
using System.Data;

namespace OBDAVIO.Data.Helpers.DataSet
{
    public class DataColumnNameEqualityComparer : IEqualityComparer<DataColumn>
    {
        public virtual bool Equals(DataColumn dc1, DataColumn dc2)
        {
            return dc1.ColumnName.Equals(dc2.ColumnName);
        }

        public virtual int GetHashCode(DataColumn dc)
        {
            return dc.ColumnName.GetHashCode();
        }
    }
}
