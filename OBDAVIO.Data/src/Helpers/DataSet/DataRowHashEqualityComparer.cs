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
    /// Hashes rows by the summed per-column hashes; rows count as equal when every column holds the
    /// same value, read as the hash reads it.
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
        /// Two rows are equal when each column has the same value; with no column list, the columns
        /// of dr1's table are compared.
        /// </summary>
        public bool Equals(DataRow dr1, DataRow dr2)
        {
            IDictionary<string, Type> columns = dcList ?? DataSetUtils.GetDataColumnsNameType(dr1.Table.Columns.Cast<DataColumn>());

            return columns.All(dc => object.Equals(getValue(dr1[dc.Key], dc.Value), getValue(dr2[dc.Key], dc.Value)));
        }

        /// <summary>
        /// The value as getHashCode reads it: dates (formatted when a format is set), int and double
        /// parsed from their text, DBNull and other values as they are.
        /// </summary>
        private object getValue(object value, Type type)
        {
            if (value == DBNull.Value) return value;
            // With a format, dates are read as their formatted text, so values that differ only
            // below the format's precision are the same.
            if (type == typeof (DateTime))
                return string.IsNullOrEmpty(dateTimeFormat) ? (object) DateTime.Parse(value.ToString()) : DateTime.Parse(value.ToString()).ToString(dateTimeFormat);
            // Parsing the text throws when a column typed as int holds text that is not an integer.
            if (type == typeof (int)) return int.Parse(value.ToString());
            if (type == typeof (double)) return double.Parse(value.ToString());
            return value;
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
                if (value != DBNull.Value)
                    result += getValue(value, dc.Value).GetHashCode();
            }
            // The sum is order-independent, so swapping values between two columns gives the same
            // hash; int addition wraps on overflow.
            return result;
        }
    }
}
