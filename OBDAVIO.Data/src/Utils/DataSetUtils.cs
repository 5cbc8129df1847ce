using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using OBDAVIO.Data.Enum;
using OBDAVIO.Data.Helpers.DataSet;

namespace OBDAVIO.Data.Utils
{
    /// <summary>
    /// Static helpers over ADO.NET tables; none of them lock, so callers must not share a table
    /// across threads while these run.
    /// </summary>
    public static class DataSetUtils
    {

        /// <summary>
        /// Appends Second's rows after First's into a new table named "Union" whose columns copy
        /// First's names and types; Second is assumed to match First column by column.
        /// </summary>
        public static DataTable Union(DataTable First, DataTable Second, bool Distinct)
        {
            // An empty or null input returns the other table itself, not a copy, so the caller
            // then holds the original instance.
            if (First == null || First.Rows.Count == 0)
                return Second;

            if (Second == null || Second.Rows.Count == 0)
                return First;

            //first collect all the columns
            DataTable newDataTable = new DataTable("Union");
            DataColumn[] NewColumns = new DataColumn[First.Columns.Count];

            for (int Col = 0; Col < First.Columns.Count; Col++)
            {
                NewColumns[Col] = new DataColumn(First.Columns[Col].ColumnName, First.Columns[Col].DataType);
            }

            //create the columns from the original tables
            newDataTable.Columns.AddRange(NewColumns);
            // BeginLoadData suspends notifications, index upkeep and constraints until
            // EndLoadData, which keeps the row-by-row loading cheap.
            newDataTable.BeginLoadData();

            //add the data
            foreach (DataRow objDr in First.Rows)
            {
                // With no primary key on the new table, LoadDataRow always adds a new row, and
                // true marks it accepted (Unchanged).
                newDataTable.LoadDataRow(objDr.ItemArray, true);
            }
            foreach (DataRow objDr in Second.Rows)
            {
                if (Distinct)
                {
                    try
                    {
                        // Removes the union's row whose values equal this one column by column,
                        // so the row is then loaded once; with no such row Remove throws on null,
                        // the empty catch swallows it and the row is simply loaded.
                        newDataTable.Rows.Remove(newDataTable.Rows.Cast<DataRow>().FirstOrDefault(dr => dr.ItemArray.Zip(objDr.ItemArray, ColumnEqual).All(equal => equal)));
                    }
                    catch (Exception ex)
                    {
                    }
                    
                    newDataTable.LoadDataRow(objDr.ItemArray, true);
                }
                else
                    newDataTable.LoadDataRow(objDr.ItemArray, true);
            }
            
            // Constraints are checked again here, so a violation found while loading surfaces from
            // this call.
            newDataTable.EndLoadData();

            return newDataTable;
        }

        public static DataTable Union(DataTable First, DataTable Second)
        {
            return DataSetUtils.Union(First, Second, false);
        }

        /// <summary>
        /// Semplice convertitore da DataRow[] a DataTable
        /// CONDIZIONE: la DataTable da usare come target deve avere lo stesso numero di colonne dei DataRow, altrimenti non ha senso il metodo
        /// </summary>
        /// <param name="arrDataRow">Array di DataRow di input</param>
        /// <param name="dtTarget">DataTable di cui un clone sarà ritornato come conversione dell'array di DataRow di input</param>
        /// <returns>DataTable convertito a partire dal DataRow[]</returns>
        public static DataTable DataRowToDataTable(DataRow[] arrDataRow, DataTable dtTarget)
		{
			//uso DataRow per salvare l'ultima riga processata da copiare sul dataTable di output
			DataRow dr = null;

			//controllo se l'array di input è vuoto
			if (arrDataRow.Length > 0)
			{
				//per convertire completamente DataRow[] in DataTable la tabella di input (da convertire) e quella di output
				//(che prende a modello quella di input) devono avere lo stesso numero di colonne altrimenti non ha senso
				//l'uso di questo metodo
				if (arrDataRow[0].ItemArray.Length != dtTarget.Columns.Count)
					return dtTarget;
			}

			// Rows are added to dtTarget itself, so the passed table is changed and returned; an
			// empty array returns it untouched.
			foreach (DataRow drTemp in arrDataRow)
			{
				//clonare la riga di input
				dr = dtTarget.NewRow();
				// Values are assigned by position, so column order must match, not just column
				// count.
				dr.ItemArray = drTemp.ItemArray;

				//inserire la riga appena clonata
				dtTarget.Rows.Add(dr);
			}

			//ritornare la DataTable
			return dtTarget;
		}

        /// <summary>
        /// Both DBNull counts as equal; one DBNull never matches a value; otherwise Equals on the
        /// first argument decides, so A must not be null.
        /// </summary>
        private static bool ColumnEqual(object A, object B)
        {
            // Compares two values to see if they are equal. Also compares DBNULL.Value.

            // Note: If your DataTable contains object fields, then you must extend this
            // function to handle them in a meaningful way if you intend to group on them.

            if (A == DBNull.Value && B == DBNull.Value) //  both are DBNull.Value
                return true;
            if (A == DBNull.Value || B == DBNull.Value) //  only one is DBNull.Value
                return false;
            return (A.Equals(B));  // value type standard comparison
        }

        /// <summary>
        /// Returns one column with each value of FieldName once; the sort makes equal values
        /// adjacent, so comparing only with the previous value is enough.
        /// </summary>
        public static DataTable SelectDistinct(DataTable SourceTable, string FieldName)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(FieldName, SourceTable.Columns[FieldName].DataType);

            object LastValue = null;
            // An empty filter selects every row; the second argument sorts them ascending by
            // FieldName.
            foreach (DataRow dr in SourceTable.Select("", FieldName))
            {
                // A null LastValue marks the first row, so that row is always added.
                if (LastValue == null || !(ColumnEqual(LastValue, dr[FieldName])))
                {
                    LastValue = dr[FieldName];
                    dt.Rows.Add(new object[] { LastValue });
                }
            }

            return dt;
        }

        public static IDictionary<string, Type> GetDataColumnsNameType(IEnumerable<DataColumn> dc)
        {
            // ToDictionary throws on a repeated column name, so the columns passed in must have
            // distinct names.
            return dc.ToDictionary(c => c.ColumnName, c => c.DataType);
        }

        /// <summary>
        /// Ritorna le colonne in comune dei DataTable dove la colonna di tipo stringa ha la precedenza
        /// </summary>
        /// <param name="dtOld"></param>
        /// <param name="dtNew"></param>
        /// <param name="avoidOrPrefer">true avoid string type, false prefer string type</param>
        /// <returns></returns>
        private static IEnumerable<DataColumn> intersectColumns(DataTable dtOld, DataTable dtNew, bool avoidOrPrefer)
        {
            // For each name in both tables, picks one of the two columns: with avoidOrPrefer true,
            // the new column unless it is a string; with false, the new column only if it is a
            // string. Order follows dtOld.
            List<DataColumn> l = new List<DataColumn>();
            foreach (DataColumn cOld in dtOld.Columns)
            {
                var cNew = dtNew.Columns[cOld.ColumnName];
                if (cNew == null)
                    continue;
                if(avoidOrPrefer)
                {
                    if (cNew.DataType != typeof(string))
                        l.Add(cNew);
                    else
                        l.Add(cOld);
                }
                else
                {
                    
                    if (cNew.DataType != typeof(string))
                        l.Add(cOld);
                    else
                        l.Add(cNew);
                }
            }
            return l;
        }

        /// <summary>
        /// Ritorna le colonne in comune dei DataTable
        /// </summary>
        /// <param name="dtOld"></param>
        /// <param name="dtNew"></param>
        /// <param name="intersectionType">
        /// {AvoidStringTypes, PreferStringTypes} 
        /// Nel caso si scelga AvoidStringTypes e le colonne siano di tipo stringa peer via del cambiamento di formato della data
        /// in fase di serializzazione, viene data precedenza alla colonna del DataTable vecchio
        /// LinqIntersectMethod: utilizza la funzione di libreria Intersect di Linq
        /// </param>
        /// <returns></returns>
        public static IEnumerable<DataColumn> IntersectColumns(DataTable dtOld, DataTable dtNew, DataColumnsIntersectionType intersectionType)
        {
            // The first two modes share the type-aware helper; any other value falls through to a
            // name-only intersection.
            switch (intersectionType)
            {
                case DataColumnsIntersectionType.AvoidStringTypes:
                case DataColumnsIntersectionType.PreferStringTypes:
                    return DataSetUtils.intersectColumns(dtOld, dtNew, intersectionType == DataColumnsIntersectionType.AvoidStringTypes);
                case DataColumnsIntersectionType.LinqIntersectMethod:
                default:
                    break;
            }
            // Yields dtOld's columns whose names also appear in dtNew, matched case-sensitively by
            // name.
            return dtOld.Columns.Cast<DataColumn>().Intersect(dtNew.Columns.Cast<DataColumn>(), new DataColumnNameEqualityComparer());
        }

        public static IDictionary<string, Type> IntersectDataColumnsNameType(DataTable dtOld, DataTable dtNew, DataColumnsIntersectionType intersectionType)
        {
            return DataSetUtils.GetDataColumnsNameType(DataSetUtils.IntersectColumns(dtOld, dtNew, intersectionType));
        }

        /// <summary>
        /// Ritorna TRUE se le colonne di dt1 e quelle di dt2 coincidono
        /// False in caso contrario, e imposta la lista di messaggi della eventuali colonne che sono diverse
        /// </summary>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public static bool CompareColumns(DataTable dt1, DataTable dt2, out List<DataColumn> messages, IEqualityComparer<DataColumn> eqComparer = null)
        {
            // With no comparer given, columns match by name only, ignoring type.
            if (eqComparer == null)
                eqComparer = new DataColumnNameEqualityComparer();

            var current = dt1.Columns.Cast<DataColumn>();
            var o = dt2.Columns.Cast<DataColumn>();
            // Only columns of dt1 missing from dt2 count; extra columns in dt2 still give true.
            messages = current.Except(o, eqComparer).ToList();
            if (messages.Count() > 0)
                return false;
            // Reached only when the list is empty, so this returns the same empty list again.
            messages = current.Except(o, eqComparer).ToList();
            return true;
        }


        /// <summary>
        /// Confronta i DataRow due a due e ritorna quelle del DataTable nuovo che non sono presenti nel DataTable vecchio
        /// </summary>
        /// <param name="dtOld"></param>
        /// <param name="dtNew"></param>
        /// <param name="drEqComparer"></param>
        /// <returns></returns>
        public static IEnumerable<DataRow> CompareRows(DataTable dtOld, DataTable dtNew, IEqualityComparer<DataRow> drEqComparer = null, DataColumnsIntersectionType drEqComparingType = DataColumnsIntersectionType.AvoidStringTypes)
        {
            // The default comparer hashes only the shared columns, so columns found in one table
            // alone never affect the match.
            if (drEqComparer == null)
            {
                var collComp = DataSetUtils.IntersectColumns(dtOld, dtNew, drEqComparingType);
                drEqComparer = new DataRowHashEqualityComparer(collComp, null);
            }

            var oldDataRows = new HashSet<DataRow>(dtOld.Rows.Cast<DataRow>(), drEqComparer);
            var newDataRows = dtNew.Rows.Cast<DataRow>();
            
            

            var ret = new List<DataRow>();
            foreach (var drNew in newDataRows)
            {
                // The old rows are hashed once; a new row matches an old one with the same hash
                // only when the comparer also finds them equal.
                if(!oldDataRows.Contains(drNew))
                    ret.Add(drNew);
            }

            return ret;
        }


        /// <summary>
        /// Joins every cell with the separator, e.g. ("a","b") gives "a - b".
        /// </summary>
        public static string SerializeValues(DataRow dr, string separator = " - ")
        {
            string msg = string.Empty;
            // The separator goes only between cells, so the values keep their own characters.
            for (int i = 0; i < dr.ItemArray.Count(); i++)
                msg = msg + (i == 0 ? string.Empty : separator) + dr[i];
            return msg;
        }

        public static string SerializeDataTableToString(DataTable table, string tableName)
        {
            // WriteXml needs a table name, so a table without one is written as tableName.
            if (string.IsNullOrEmpty(table.TableName)) table.TableName = tableName;
            using (var stringWriter = new StringWriter())
            {
                // The schema is written with the data, so the text can be read back with typed
                // columns.
                table.WriteXml(stringWriter, XmlWriteMode.WriteSchema, false);
                return stringWriter.ToString();
            }
        }


        /// <summary>
        /// Aggiorna un DataSet tramite un altro
        /// </summary>
        /// <param name="dsToUpdate"></param>
        /// <param name="dsToImport"></param>
        /// <param name="dt_compareColumnName"></param>
        /// <param name="dsToUpdate_mainTableName"></param>
        /// <param name="dsToImport_mainTableName"></param>
        /// <param name="dsToUpdate_refKey"></param>
        /// <param name="dsToImport_refKey"></param>
        /// <param name="dateTimeConversionFormat"></param>
        /// <param name="dsToUpdate_deletedOnColumn">Nella tabella origine la riga non viene mai cancellata, tutt'al più se viene cancellata in quella di destinazione, per questo può avere senso creare una colonna del tipo "DeletedOn" in modo da aggiungere questo campo su ogni tabella del DS destinazione in modo da capire quando è stato cancellato l'elemento (id utente?data?)</param>
        public static string UpdateDataSet(DataSet dsToUpdate, DataSet dsToImport, string dt_compareColumnName, string dsToUpdate_mainTableName, string dsToImport_mainTableName, string dsToUpdate_refKey, string dsToImport_refKey, string dateTimeConversionFormat, string dsToUpdate_deletedOnColumn)
        {
            // Collects, comma separated, the names of child tables with no counterpart in the
            // import set.
            string msg = string.Empty;

            // For each main row, finds the import row with the same compare key, then adds to
            // every child table the import children missing from it.
            DataTable dt_main_d = dsToUpdate.Tables[dsToUpdate_mainTableName];
            DataTable dt_main_i = dsToImport.Tables[dsToImport_mainTableName];
            foreach(DataRow dr_main_d in dt_main_d.Rows.Cast<DataRow>().ToList())
            {
                //try to find the id of this row to update in the other dataset
                DataRow dr_main_i = dt_main_i.Rows.Cast<DataRow>().FirstOrDefault(dr => string.Equals(dr[dt_compareColumnName] as string, dr_main_d[dt_compareColumnName] as string, StringComparison.InvariantCultureIgnoreCase));
                if (dr_main_i == null)
                {
                    // With no soft-delete column the row is deleted (an Added row leaves the table,
                    // so the loop runs over a copy of Rows); otherwise it is stamped with the local
                    // time.
                    if(string.IsNullOrEmpty(dsToUpdate_deletedOnColumn))
                        dr_main_d.Delete();
                    else
                        dr_main_d[dsToUpdate_deletedOnColumn] = DateTime.Now;
                    //this row has been removed on the import dataset, don't care, skip
                    continue;
                }

                //check which id has the row in the other dataset to be updated
                int importKeyId = (int)dr_main_i[dsToImport_refKey];

                //check the id of this row in the dataset to be updated
                if (dr_main_d["Id"] == DBNull.Value)
                    return "Una riga della tabella principale del dataset da aggiornare ha Id nullo";
                
                // The main table must have an int "Id" column; a null Id stops everything and
                // returns a message, leaving earlier changes in place.
                int dsToUpdate_drMain_Id = (int)dr_main_d["Id"];

                foreach (DataTable dt_d in dsToUpdate.Tables)
                {
                    if (dt_d.TableName == dsToUpdate_mainTableName)
                        continue;

                    //remove tablename semantics to retrieve effective corresponding tablename
                    string tableNameToFind = dt_d.TableName.Substring(dt_d.TableName.IndexOf("_") + 1);
                    DataTable dt_i = dsToImport.Tables[tableNameToFind];
                    if (dt_i == null)
                    {
                        //avoid people being stupid to check errors in the debugger
                        msg = msg+ dt_d.TableName + ", ";
                        continue;
                    }
                    // The import child's ref key must be a non-null int; DBNull there makes the
                    // cast throw.
                    var drI_sel = dt_i.Rows.Cast<DataRow>().Where(drI => (int)drI[dsToImport_refKey] == importKeyId);
                    var drD_sel = dt_d.Rows.Cast<DataRow>().Where(drD => drD[dsToUpdate_refKey] != DBNull.Value && dsToUpdate_drMain_Id == (int)drD[dsToUpdate_refKey]);
                    // With no date format, string-typed columns are preferred for the hash; with
                    // one, non-string columns win, with the old column kept when the new one is a
                    // string.
                    var dr_equalityComparer = new DataRowHashEqualityComparer(DataSetUtils.IntersectDataColumnsNameType(dt_i, dt_d, string.IsNullOrEmpty(dateTimeConversionFormat) ? DataColumnsIntersectionType.PreferStringTypes : DataColumnsIntersectionType.AvoidStringTypes), dateTimeConversionFormat);

                    //check for foreign key deleted record
                    foreach (var drI in drI_sel)
                    {
                        bool found = false;
                        int drI_hash = dr_equalityComparer.GetHashCode(drI);
                        // drD_sel is re-evaluated for every import row, so rows imported earlier
                        // in this loop are also checked.
                        foreach (var drD in drD_sel)
                        {
                            int drD_hash = dr_equalityComparer.GetHashCode(drD);
                            if (drD_hash == drI_hash && dr_equalityComparer.Equals(drD, drI))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // ImportRow keeps the row's values and state; the ref key is then
                            // pointed at this main row's Id.
                            dt_d.ImportRow(drI);
                            dt_d.Rows[dt_d.Rows.Count - 1][dsToUpdate_refKey] = dsToUpdate_drMain_Id;
                        }
                    }
                }
            }
            // The prefix is returned even when no table was missing.
            return "Tabelle non trovate sul dataset da importare: " + msg;
        }


        /// <summary>
        /// Aggiorna un DataTable tramite un altro
        /// </summary>
        /// <param name="dtToUpdate"></param>
        /// <param name="dtToImport"></param>
        public static void UpdateDataSet(DataTable dtToUpdate, DataTable dtToImport, string dt_compareColumnName, string dtToUpdate_deletedOnColumnName)
        {
            // Columns of dtToUpdate whose names exist in dtToImport; only these are copied.
            var dtToImport_columns = dtToUpdate.Columns.Cast<DataColumn>().Intersect(dtToImport.Columns.Cast<DataColumn>(), new DataColumnNameEqualityComparer());

            foreach (DataRow dr_i in dtToImport.Rows.Cast<DataRow>())
            {
                // Matches by the compare column as strings ignoring case; the first match wins if
                // duplicates exist.
                DataRow dr_u = dtToUpdate.Rows.Cast<DataRow>().FirstOrDefault(dr => string.Equals(dr[dt_compareColumnName] as string, dr_i[dt_compareColumnName] as string, StringComparison.InvariantCultureIgnoreCase));
                if (dr_u == null)
                {
                    //insert
                    var drInsert = dtToUpdate.NewRow();
                    foreach (var column in dtToImport_columns)
                    {
                        DataColumn column_i = column;
                        drInsert[column_i.ColumnName] = dr_i[column_i.ColumnName];
                    }
                    dtToUpdate.Rows.Add(drInsert);
                }
                else
                {
                    foreach (var column in dtToImport_columns)
                    {
                        DataColumn column_i = column;
                        // Only values that differ are copied.
                        if (!object.Equals(dr_u[column_i.ColumnName], dr_i[column_i.ColumnName]))
                        {
                            //update
                            dr_u[column_i.ColumnName] = dr_i[column_i.ColumnName];
                        }
                    }
                }
            }
            // Rows missing from the import get a time stamp once; an already set stamp is kept,
            // and matching rows are never un-stamped.
            foreach (DataRow dr_u in dtToUpdate.Rows.Cast<DataRow>())
            {
                DataRow dr_i = dtToImport.Rows.Cast<DataRow>().FirstOrDefault(dr => string.Equals(dr[dt_compareColumnName] as string, dr_u[dt_compareColumnName] as string, StringComparison.InvariantCultureIgnoreCase));
                if (dr_i == null)
                {
                    //"delete"
                    if (dr_u[dtToUpdate_deletedOnColumnName] == DBNull.Value)
                        dr_u[dtToUpdate_deletedOnColumnName] = DateTime.Now;
                }
            }
        }


        public static IEnumerable<T> GetColumnData<T>(DataTable dt, string columnName)
        {
            List<T> ret = new List<T>();
            foreach (DataRow dr in dt.Rows)
                ret.Add(GetRowValue<T>(dr, columnName));
            return ret;
        }

        public static string GetRowValue(DataRow dr, string columnName)
        {
            if (dr[columnName] is DBNull)
                return string.Empty;
            else
                return dr[columnName].ToString();
        }

        /// <summary>
        /// DBNull yields default(T), e.g. 0 for int; other values go through Convert.ChangeType,
        /// which throws if they cannot convert.
        /// </summary>
        public static T GetRowValue<T>(DataRow dr, string columnName)
        {
            if (dr[columnName] is DBNull)
                return default(T);
            else
                return (T)Convert.ChangeType(dr[columnName], typeof(T));
        }

        public static T GetRowValue<T>(DataRow dr, int columnIndex)
        {
            if (dr[columnIndex] is DBNull)
                return default(T);
            else
                return (T)Convert.ChangeType(dr[columnIndex], typeof(T));
        }


        /// <summary>
        /// Folds each run of newCols rows into one wide row, e.g. 3 columns with newCols 2 gives 6
        /// columns, rows 1 and 2 forming one row. The added columns have no type set.
        /// </summary>
        public static DataTable DataTableToMultipleColumns(DataTable table, int newCols)
        {
            var newTable = table.Clone();//create new table with same structure of old one

            // Add columns:  // Add multiple columns according to how many columns you want

            int counter = -1;//it is used to count row
            int colCounter = 0;//it is used to count column
            for (int j = 1; j < newCols; j++)
            {
                int count = 0;//it is used to get column name from first row
                foreach (DataColumn col in table.Columns)
                {
                    newTable.Columns.Add(new DataColumn(table.Columns[count].ColumnName + j));
                    //this will set column name like platno1..   newpAndaTime2.. newPlatno3 etc
                    count++;
                }
            }

            // Add rows

            foreach (DataRow row in table.Rows)
            {
                //this way we can take index of rows which came from old table. if u want to learn mod go to this link: http://en.wikipedia.org/wiki/Modulo_operation
                int hangSorsz = ++counter % newCols;
                // Every newCols-th row opens a new output row; the following rows fill the next
                // column block of it.
                if (hangSorsz == 0)
                    newTable.ImportRow(row);//just import row from first table.
                else
                {
                    colCounter = 0;//reset colCounter when row changes.
                    foreach (DataColumn col in table.Columns)
                    {
                        //here is how to fill row with different columns:
                        //First take last row where data is inserted,
                        //hangSorsz is an offset what you need because you moving your data to different columns to fill your row
                        //table.columns.count is to decide with offset, because our newCols count is n times bigger than columns in old table
                        //colCounter is to decide where data need to insert. you'll get better sample if you delete table.columns.count , and colCounter from this code
                        newTable.Rows[newTable.Rows.Count - 1][colCounter + (hangSorsz * table.Columns.Count)] = row[colCounter];
                        colCounter++;
                    }
                }
            }
            return newTable;
        }
    }
}
