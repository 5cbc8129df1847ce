/*
 * Exercises the shared data helpers (DataSetUtils, QueryUtils, the converters, the row and column
 * comparers and DataCommandUtils) on small in-memory tables. The cases pin down edge behaviour:
 * duplicates, DBNull, letter case in column names, differing column types and missing columns.
 * Each test builds its own tables, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using OBDAVIO.Data.Enum;
using OBDAVIO.Data.Helpers.DataSet;
using OBDAVIO.Data.Utils;
using Xunit;

namespace OBDAVIO.Tests
{
    public class DataUtilsTests
    {
        private static DataTable table(string name, params object[] columnsAndTypes)
        {
            DataTable dt = new DataTable(name);
            for (int i = 0; i < columnsAndTypes.Length; i += 2)
                dt.Columns.Add((string)columnsAndTypes[i], (Type)columnsAndTypes[i + 1]);
            return dt;
        }

        /// <summary>
        /// Prefixes each column with its table name, so the asserts show which of the two tables a
        /// returned column came from.
        /// </summary>
        private static IEnumerable<string> names(IEnumerable<DataColumn> columns)
        {
            return columns.Select(c => c.Table.TableName + "." + c.ColumnName);
        }

        [Fact]
        public void UnionAppendsRowsOrReturnsTheOtherTable()
        {
            DataTable first = table("A", "Id", typeof(int), "Name", typeof(string));
            DataTable second = first.Clone();
            first.Rows.Add(1, "uno");
            first.Rows.Add(2, "due");
            second.Rows.Add(2, "due");
            second.Rows.Add(3, "tre");

            // Without the third argument Union keeps duplicates, so rows 1,2 and 2,3 give 1,2,2,3.
            // With true, the repeated row 2 appears once.
            DataTable union = DataSetUtils.Union(first, second);
            Assert.Equal("Union", union.TableName);
            Assert.Equal(new[] { 1, 2, 2, 3 }, union.Rows.Cast<DataRow>().Select(r => (int)r["Id"]));
            Assert.Equal(typeof(int), union.Columns["Id"].DataType);
            Assert.Equal(new[] { "1 uno", "2 due", "3 tre" }, DataSetUtils.Union(first, second, true).Rows.Cast<DataRow>().Select(r => r["Id"] + " " + r["Name"]));

            // An empty first table gives back the second table itself, and a null second gives
            // back the first, not copies.
            Assert.Same(second, DataSetUtils.Union(first.Clone(), second));
            Assert.Same(first, DataSetUtils.Union(first, null, true));
        }

        [Fact]
        public void DataRowToDataTableNeedsTheSameColumnCount()
        {
            DataTable source = table("S", "Id", typeof(int), "Name", typeof(string));
            source.Rows.Add(1, "uno");
            source.Rows.Add(2, "due");

            DataTable target = source.Clone();
            Assert.Same(target, DataSetUtils.DataRowToDataTable(source.Select("Id > 1"), target));
            Assert.Equal("due", target.Rows.Cast<DataRow>().Single()["Name"]);

            DataTable narrow = table("N", "Id", typeof(int));
            // A target with one column instead of two receives no rows, and no exception is
            // raised.
            DataSetUtils.DataRowToDataTable(source.Select(), narrow);
            Assert.Empty(narrow.Rows);
        }

        [Fact]
        public void SelectDistinctKeepsEachValueOnce()
        {
            DataTable dt = table("T", "State", typeof(string), "Kind", typeof(string));
            dt.Rows.Add("b", "x");
            dt.Rows.Add("a", "x");
            dt.Rows.Add("b", "y");
            dt.Rows.Add(DBNull.Value, "x");
            dt.Rows.Add("a", "x");

            object[] expected = { DBNull.Value, "a", "b" };
            // Both helpers return the distinct values sorted with DBNull first, not in the order
            // they appear.
            Assert.Equal(expected, DataSetUtils.SelectDistinct(dt, "State").Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(expected, QueryUtils.SelectDistinct(dt, "State").Rows.Cast<DataRow>().Select(r => r[0]));

            DataTable pairs = QueryUtils.SelectDistinct(dt, new[] { "State", "Kind" });
            // With several columns the first-seen order is kept: bx, ax, by, then the DBNull row,
            // which prints as x because DBNull converts to an empty string. The second a,x is
            // dropped.
            Assert.Equal(new[] { "bx", "ax", "by", "x" }, pairs.Rows.Cast<DataRow>().Select(r => r[0].ToString() + r[1]));

            DataTable split = table("S", "A", typeof(string), "B", typeof(string));
            split.Rows.Add("1", "23");
            split.Rows.Add("12", "3");
            // "1","23" and "12","3" join to the same text yet stay two rows, so values are
            // compared column by column.
            Assert.Equal(2, QueryUtils.SelectDistinct(split, new[] { "A", "B" }).Rows.Count);
        }

        [Fact]
        public void IntersectColumnsInItsThreeModes()
        {
            DataTable dtOld = table("Old", "Id", typeof(int), "Date", typeof(string), "Name", typeof(string), "Only", typeof(int));
            DataTable dtNew = table("New", "Id", typeof(string), "Date", typeof(DateTime), "name", typeof(string));

            // Columns pair up by name ignoring case (Name with name), and Only, which New lacks,
            // is dropped. AvoidStringTypes takes the non-string side of each pair (Old.Id int,
            // New.Date DateTime), or the first table's column when both are strings.
            Assert.Equal(new[] { "Old.Id", "New.Date", "Old.Name" }, names(DataSetUtils.IntersectColumns(dtOld, dtNew, DataColumnsIntersectionType.AvoidStringTypes)));
            // PreferStringTypes takes the string side instead (New.Id, Old.Date), or the second
            // table's column when both are strings.
            Assert.Equal(new[] { "New.Id", "Old.Date", "New.name" }, names(DataSetUtils.IntersectColumns(dtOld, dtNew, DataColumnsIntersectionType.PreferStringTypes)));
            // This mode matches names with case, so Name and name do not pair, and it returns the
            // first table's columns even where the types differ.
            Assert.Equal(new[] { "Old.Id", "Old.Date" }, names(DataSetUtils.IntersectColumns(dtOld, dtNew, DataColumnsIntersectionType.LinqIntersectMethod)));
        }

        [Fact]
        public void CompareColumnsListsColumnsMissingFromTheSecond()
        {
            DataTable dt1 = table("A", "Id", typeof(int), "Code", typeof(string));
            DataTable dt2 = table("B", "Id", typeof(string), "code", typeof(string), "Extra", typeof(int));

            List<DataColumn> missing;
            // Columns are matched by name with case and regardless of type: Id int against Id
            // string counts as present, Code against code does not, and Extra, found only in the
            // second table, is not reported.
            Assert.False(DataSetUtils.CompareColumns(dt1, dt2, out missing));
            Assert.Equal(new[] { "A.Code" }, names(missing));

            Assert.True(DataSetUtils.CompareColumns(table("C", "Id", typeof(int)), dt2, out missing));
            Assert.Empty(missing);
            // The name-and-type comparer makes Id int differ from Id string, so the same call
            // fails.
            Assert.False(DataSetUtils.CompareColumns(table("C", "Id", typeof(int)), dt2, out missing, new DataColumnNameTypeEqualityComparer()));
        }

        [Fact]
        public void CompareRowsReturnsNewRowsNotInTheOld()
        {
            DataTable dtOld = table("Old", "Id", typeof(int), "Name", typeof(string));
            DataTable dtNew = table("New", "Id", typeof(int), "Name", typeof(string), "Note", typeof(string));
            dtOld.Rows.Add(1, "uno");
            dtNew.Rows.Add(1, "uno", "ignorata");
            dtNew.Rows.Add(2, "due", null);

            // The Note column, which only dtNew has, is ignored: new row 1 matches old row 1, and
            // only row 2 is returned.
            Assert.Equal(new object[] { 2 }, DataSetUtils.CompareRows(dtOld, dtNew).Select(r => r["Id"]));
        }

        [Fact]
        public void RowHashComparerUsesTheDateFormat()
        {
            DataTable dt = table("T", "When", typeof(DateTime));
            DataRow a = dt.Rows.Add(new DateTime(2026, 1, 2, 10, 30, 5));
            DataRow b = dt.Rows.Add(new DateTime(2026, 1, 2, 10, 30, 59));

            // With the format, 10:30:05 and 10:30:59 reduce to the same minute and compare equal;
            // without it, the seconds count.
            Assert.True(new DataRowHashEqualityComparer(dt.Columns.Cast<DataColumn>(), "yyyy-MM-dd HH:mm").Equals(a, b));
            Assert.False(new DataRowHashEqualityComparer(dt.Columns.Cast<DataColumn>()).Equals(a, b));
            Assert.False(new DataRowHashEqualityComparer().Equals(a, b));

            DataTable pairs = table("P", "A", typeof(int), "B", typeof(int));
            // Rows 1,2 and 2,1 differ, so the result depends on column order and not only on the
            // set of values.
            Assert.False(new DataRowHashEqualityComparer().Equals(pairs.Rows.Add(1, 2), pairs.Rows.Add(2, 1)));
        }

        [Fact]
        public void UpdateDataSetAddsMissingChildRows()
        {
            DataSet dsUpdate = new DataSet();
            DataTable main = table("Main", "Id", typeof(int), "Code", typeof(string));
            DataTable child = table("d_Child", "MainId", typeof(int), "Name", typeof(string));
            dsUpdate.Tables.AddRange(new[] { main, child, table("d_Missing", "MainId", typeof(int)) });
            main.Rows.Add(1, "A");
            DataRow gone = main.Rows.Add(2, "B");
            child.Rows.Add(1, "f1");
            dsUpdate.AcceptChanges();
            DataRow added = main.Rows.Add(3, "C");

            DataSet dsImport = new DataSet();
            DataTable mainImport = table("Main", "ItemId", typeof(int), "Code", typeof(string));
            DataTable childImport = table("Child", "ItemId", typeof(int), "Name", typeof(string));
            dsImport.Tables.AddRange(new[] { mainImport, childImport });
            mainImport.Rows.Add(10, "a");
            childImport.Rows.Add(10, "f1");
            childImport.Rows.Add(10, "f2");
            childImport.Rows.Add(11, "altro");

            string msg = DataSetUtils.UpdateDataSet(dsUpdate, dsImport, "Code", "Main", "Main", "MainId", "ItemId", null, null);

            // Each child table is looked up in the import without its d_ prefix, so d_Child reads
            // Child. d_Missing has no Missing table and is named in the message, each name
            // followed by a comma and a space.
            Assert.Equal("Tabelle non trovate sul dataset da importare: d_Missing, ", msg);
            // Import row 10 with code a matches update row 1 with code A regardless of case, so
            // its children get MainId 1. f1 is already there and is not doubled, f2 is added, and
            // altro is skipped because its ItemId 11 has no main row.
            Assert.Equal(new[] { "1 f1", "1 f2" }, child.Rows.Cast<DataRow>().Select(r => r["MainId"] + " " + r["Name"]));
            // Main rows absent from the import are deleted: row 2, already accepted, becomes
            // Deleted, while row 3, only added, becomes Detached.
            Assert.Equal(DataRowState.Deleted, gone.RowState);
            Assert.Equal(DataRowState.Detached, added.RowState);
        }

        [Fact]
        public void UpdateDataTableInsertsUpdatesAndStamps()
        {
            DataTable dtUpdate = table("U", "Code", typeof(string), "Name", typeof(string), "DeletedOn", typeof(DateTime));
            dtUpdate.Rows.Add("A", "vecchio", DBNull.Value);
            dtUpdate.Rows.Add("B", "b", DBNull.Value);
            DataTable dtImport = table("I", "Code", typeof(string), "Name", typeof(string));
            dtImport.Rows.Add("a", "nuovo");
            dtImport.Rows.Add("C", "c");

            DataSetUtils.UpdateDataSet(dtUpdate, dtImport, "Code", "DeletedOn");

            // Rows match on Code ignoring case: A takes the imported code and name (a nuovo), B
            // stays as it was, and C is appended at the end.
            Assert.Equal(new[] { "a nuovo", "B b", "C c" }, dtUpdate.Rows.Cast<DataRow>().Select(r => r["Code"] + " " + r["Name"]));
            // Only B, which is missing from the import, gets a DeletedOn stamp; the updated and
            // the inserted rows keep DBNull.
            Assert.Equal(new[] { false, true, false }, dtUpdate.Rows.Cast<DataRow>().Select(r => r["DeletedOn"] != DBNull.Value));
        }

        [Fact]
        public void SerializeValuesAndTable()
        {
            DataTable dt = table("T", "Id", typeof(int), "Name", typeof(string));
            dt.Rows.Add(1, "uno");
            Assert.Equal("1 - uno", DataSetUtils.SerializeValues(dt.Rows[0]));
            Assert.Equal("1;uno", DataSetUtils.SerializeValues(dt.Rows[0], ";"));
            // Values are joined with " - " by default, and a dash or minus sign inside a value is
            // not escaped.
            Assert.Equal("-2 - due-", DataSetUtils.SerializeValues(dt.Rows.Add(-2, "due-")));

            DataTable back = new DataTable();
            // The XML carries its schema, so reading it back restores the int type of Id.
            back.ReadXml(new StringReader(DataSetUtils.SerializeDataTableToString(dt, "T")));
            Assert.Equal(typeof(int), back.Columns["Id"].DataType);
            Assert.Equal("uno", back.Rows[0]["Name"]);

            DataTable unnamed = dt.Copy();
            unnamed.TableName = string.Empty;
            Assert.Contains("<T>", DataSetUtils.SerializeDataTableToString(unnamed, "T"));
        }

        [Fact]
        public void ColumnDataAndRowValuesMapDBNull()
        {
            DataTable dt = table("T", "Id", typeof(int), "Name", typeof(string));
            dt.Rows.Add(4, "x");
            dt.Rows.Add(DBNull.Value, DBNull.Value);

            // DBNull becomes the type's default: 0 for int here, and an empty string from
            // GetRowValue.
            Assert.Equal(new[] { 4, 0 }, DataSetUtils.GetColumnData<int>(dt, "Id"));
            Assert.Equal(string.Empty, DataSetUtils.GetRowValue(dt.Rows[1], "Name"));
            Assert.Equal("4", DataSetUtils.GetRowValue<string>(dt.Rows[0], 0));
        }

        [Fact]
        public void ConvertersAndCompare()
        {
            Assert.Null(DataSetConverterUtils.ToString(DBNull.Value));
            Assert.Equal("5", DataSetConverterUtils.ToString(5));
            // ToDateTime parses the text DateTime.ToString produces, and gives DateTime.MinValue
            // for text that is not a date instead of throwing.
            Assert.Equal(new DateTime(2026, 3, 1), DataSetConverterUtils.ToDateTime(new DateTime(2026, 3, 1).ToString()));
            Assert.Equal(DateTime.MinValue, DataSetConverterUtils.ToDateTime("non è una data"));
            // ToChar takes the first character, and gives a space for an empty string.
            Assert.Equal('x', DataSetConverterUtils.ToChar("xyz"));
            Assert.Equal(' ', DataSetConverterUtils.ToChar(""));

            Assert.True(DataCompareUtils.AreEqual(DBNull.Value, DBNull.Value));
            Assert.False(DataCompareUtils.AreEqual(DBNull.Value, 1));
            Assert.True(DataCompareUtils.AreEqual(1, 1));
            Assert.False(DataCompareUtils.AreEqual(1, 2));
        }

        [Fact]
        public void DataTableToMultipleColumnsFoldsRows()
        {
            DataTable dt = table("T", "A", typeof(string), "B", typeof(string));
            dt.Rows.Add("1a", "1b");
            dt.Rows.Add("2a", "2b");
            dt.Rows.Add("3a", "3b");

            // With 2, every two rows fold into one row, with A and B repeated as A1 and B1. The
            // third row is left alone and padded with DBNull.
            DataTable wide = DataSetUtils.DataTableToMultipleColumns(dt, 2);
            Assert.Equal(new[] { "A", "B", "A1", "B1" }, wide.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "1a", "1b", "2a", "2b" }, wide.Rows[0].ItemArray);
            Assert.Equal(new object[] { "3a", "3b", DBNull.Value, DBNull.Value }, wide.Rows[1].ItemArray);
        }

        [Fact]
        public void CommandTextListsParametersWithValues()
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM Item WHERE Id = @id");
            cmd.Parameters.AddWithValue("@id", 3);
            cmd.Parameters.Add(new SqlParameter("@none", SqlDbType.Int));

            // The parameter list follows the text with no space before "Param:", each parameter
            // written as name = value with a comma. @none, which has no value, does not appear by
            // name.
            Assert.Equal("SELECT * FROM Item WHERE Id = @idParam: @id = 3,  ", DataCommandUtils.strGetCommandWithParameters(cmd));
        }
    }
}
