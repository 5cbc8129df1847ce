/*
 * Compares database values: two DBNull values are equal, DBNull and any other value are not, and
 * otherwise A.Equals(B) decides.
 */
#region

using System;

#endregion

namespace OBDAVIO.Data.Utils
{
    public class DataCompareUtils
    {
        public static bool AreEqual(object A, object B)
        {
            if (A == DBNull.Value && B == DBNull.Value)
                return true; 
            if (A == DBNull.Value || B == DBNull.Value) 
                return false; 
            return (A.Equals(B));
        }
    }
}
