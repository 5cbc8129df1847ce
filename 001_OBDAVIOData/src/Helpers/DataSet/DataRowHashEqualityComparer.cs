#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBDAVIO.Data.Utils;

#endregion

namespace OBDAVIO.Data.Helpers.DataSet
{
    /// <summary>
    /// Rows count as equal when the summed per-column hashes match, so this compares hashes rather
    /// than values and two different rows can collide.
    /// </summary>
    public class DataRowHashEqualityComparer : IEqualityComparer<DataRow>
    {
        private readonly IDictionary<string, Type> dcList;
        private string dateTimeFormat;

        public DataRowHashEqualityComparer()
        {
        }

        public DataRowHashEqualityComparer(IEnumerable<DataColumn> _dcList, string _dateTimeFormat = null)
        {
            // With no column list, GetHashCode falls back to every column of the row's own table.
            dcList = DataSetUtils.GetDataColumnsNameType(_dcList);
            dateTimeFormat = _dateTimeFormat;
        }

        public DataRowHashEqualityComparer(IDictionary<string, Type> _dcDict, string _dateTimeFormat = null)
        {
            dcList = _dcDict;
            dateTimeFormat = _dateTimeFormat;
        }

        /// <summary>
        /// Two rows are equal exactly when their computed hashes are equal.
        /// </summary>
        public bool Equals(DataRow dc1, DataRow dc2)
        {
            int hash1 = GetHashCode(dc1);
            int hash2 = GetHashCode(dc2);

            return hash1 == hash2;
        }


        public int GetHashCode(DataRow dr)
        {
            // se l'elenco delle colonne non è specificato uso tutte le colonne della datatable
            if (dcList != null)
                return getHashCode(dr, dcList);
            else
                return getHashCode(dr, DataSetUtils.GetDataColumnsNameType(dr.Table.Columns.Cast<DataColumn>()));
        }

        private int getHashCode(DataRow dr, IDictionary<string, Type> dcList)
        {
            int result = 0;
            object value;

            foreach (KeyValuePair<string, Type> dc in dcList)
            {
                // è un IDictionary quindi non ci sono duplicati
                value = dr[dc.Key];
                // A DBNull column adds nothing to the sum, so a null and a value hashing to zero
                // are not told apart.
                if (value == DBNull.Value)
                {
                }
                else if (dc.Value == typeof (DateTime))
                {
                    // With a format, dates hash on their formatted text, so values that differ
                    // only below the format's precision hash the same.
                    if (string.IsNullOrEmpty(dateTimeFormat)) result += DateTime.Parse(value.ToString()).GetHashCode();
                    else
                        result +=
                            DateTime.Parse(value.ToString()).ToString(dateTimeFormat).GetHashCode();
                }
                else if (dc.Value == typeof (int))
                {
                    // Parsing the text throws when a column typed as int holds text that is not an
                    // integer.
                    result += int.Parse(value.ToString()).GetHashCode();
                }
                else if (dc.Value == typeof (double))
                {
                    result += double.Parse(value.ToString()).GetHashCode();
                }
                else
                {
                    result += value.GetHashCode();
                }
            }
            // The sum is order-independent, so swapping values between two columns gives the same
            // hash; int addition wraps on overflow.
            return result;
        }
    }
}
