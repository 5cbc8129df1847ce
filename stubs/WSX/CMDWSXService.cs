// Stand-in for the back-end web service, which can't be had here: it keeps its tables in a DataSet
// XML file (with schema) and writes them back after each change.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBDAVIO.Data.WS.Helpers;

namespace OBDAVIO.Data.WS
{
    public class CMDWSXService
    {
        public const int ErrorCode = 100;

        public static CMDWSXService Instance { get; set; }

        private readonly string dataFile;
        private readonly DataSet data = new DataSet();

        public CMDWSXService(string dataFile)
        {
            this.dataFile = dataFile;
            data.ReadXml(dataFile, XmlReadMode.ReadSchema);
        }

        /// <summary>
        /// Copia di tutte le tabelle, relazioni comprese.
        /// </summary>
        public CMDWSXResponse GetDataSet()
        {
            return answer(() => data.Copy());
        }

        public CMDWSXResponse Get(string tableName, int id)
        {
            return answer(() => rowSet(find(tableName, id)));
        }

        /// <summary>
        /// Id 0 inserisce una riga con il primo Id libero, altrimenti aggiorna la riga con quell'Id.
        /// </summary>
        public CMDWSXResponse Save(string tableName, IDictionary<string, object> values)
        {
            return answer(() =>
            {
                DataTable dt = data.Tables[tableName];
                int id = Convert.ToInt32(values["Id"]);
                DataRow dr = id == 0 ? dt.NewRow() : find(tableName, id);
                if (id == 0) dr["Id"] = dt.Rows.Count == 0 ? 1 : dt.Rows.Cast<DataRow>().Max(r => (int)r["Id"]) + 1;
                foreach (KeyValuePair<string, object> value in values.Where(v => v.Key != "Id"))
                    dr[value.Key] = value.Value ?? DBNull.Value;
                if (id == 0) dt.Rows.Add(dr);
                write();
                return rowSet(dr);
            });
        }

        public CMDWSXResponse Delete(string tableName, int id)
        {
            return answer(() =>
            {
                find(tableName, id).Delete();
                write();
                return new DataSet();
            });
        }

        private DataRow find(string tableName, int id)
        {
            DataRow dr = data.Tables[tableName].Rows.Cast<DataRow>().FirstOrDefault(r => (int)r["Id"] == id);
            if (dr == null) throw new KeyNotFoundException(string.Format("Nessuna riga con Id {0} nella tabella '{1}'.", id, tableName));
            return dr;
        }

        private static DataSet rowSet(DataRow dr)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(dr.Table.Clone());
            ds.Tables[0].ImportRow(dr);
            return ds;
        }

        private void write()
        {
            data.AcceptChanges();
            data.WriteXml(dataFile, XmlWriteMode.WriteSchema);
        }

        private CMDWSXResponse answer(Func<DataSet> call)
        {
            try
            {
                return new CMDWSXResponse { Result = true, DataSet = call() };
            }
            catch (Exception ex)
            {
                data.RejectChanges();
                return new CMDWSXResponse { Result = false, ErrorCode = ErrorCode, ErrorDescription = ex.Message };
            }
        }
    }
}
