/*
 * Narrows the name comparer so two columns match only when their names are equal and their
 * DataType is the same Type; the name is checked first.
 */
using System.Data;

namespace OBDAVIO.Data.Helpers.DataSet
{
    public class DataColumnNameTypeEqualityComparer : DataColumnNameEqualityComparer
    {
        public override bool Equals(DataColumn dc1, DataColumn dc2)
        {
            return base.Equals(dc1, dc2) && dc1.DataType == dc2.DataType;
        }

        public override int GetHashCode(DataColumn dc)
        {
            return base.GetHashCode() + dc.DataType.GetHashCode();
        }
    }
}
