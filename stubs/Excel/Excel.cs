// Stand-in for Excel, which can't run here: it keeps the cells written in memory and, when the
// application is made visible, writes the used rows of the active sheet to standard output, cells
// separated by tabs. Formatting calls are accepted and do nothing; quitting drops the workbooks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlVAlign { xlVAlignCenter }

    public enum XlPattern { xlPatternSolid }

    public enum XlAutoFilterOperator { xlAnd }

    public class Application
    {
        private bool visible;

        public Workbooks Workbooks { get; private set; }

        public bool UserControl { get; set; }

        public bool DisplayAlerts { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Every set to true prints the sheet again, even when the application is already
                // visible, whereas Excel only shows its window and writes nothing to the console.
                if (visible && Workbooks.Active != null)
                    (Workbooks.Active.ActiveSheet as _Worksheet).Show(Console.Out);
            }
        }

        public Application()
        {
            Workbooks = new Workbooks();
        }

        /// <summary>
        /// Unlike Excel, whose Quit closes the application, this object stays usable afterwards
        /// with an empty Workbooks.
        /// </summary>
        public void Quit()
        {
            Workbooks = new Workbooks();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        internal _Workbook Active { get; private set; }

        public _Workbook Add(object template)
        {
            Active = new _Workbook();
            return Active;
        }
    }

    public class _Workbook
    {
        public object ActiveSheet { get; private set; }

        public Styles Styles { get; private set; }

        public _Workbook()
        {
            ActiveSheet = new _Worksheet();
            Styles = new Styles();
        }
    }

    public class Styles
    {
        public Style Add(string name, object basedOn)
        {
            return new Style();
        }
    }

    public class Style
    {
        public Font Font { get; private set; }
        public Interior Interior { get; private set; }

        public Style()
        {
            Font = new Font();
            Interior = new Interior();
        }
    }

    public class Font
    {
        public object Name { get; set; }
        public object Size { get; set; }
        public object Color { get; set; }
        public object Bold { get; set; }
        public object Italic { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
        public object Pattern { get; set; }
    }

    public class _Worksheet
    {
        private readonly SortedDictionary<int, SortedDictionary<int, object>> cells = new SortedDictionary<int, SortedDictionary<int, object>>();

        public Range Rows { get { return new Range(this, 0); } }

        public Range Cells { get { return new Range(this, 0); } }

        internal void SetValue(int row, int column, object value)
        {
            if (!cells.ContainsKey(row)) cells[row] = new SortedDictionary<int, object>();
            cells[row][column] = value;
        }

        internal void Show(System.IO.TextWriter writer)
        {
            if (cells.Count == 0) return;
            int lastColumn = cells.Values.Max(r => r.Keys.Max());
            for (int row = 1; row <= cells.Keys.Max(); row++)
            {
                SortedDictionary<int, object> values;
                cells.TryGetValue(row, out values);
                writer.WriteLine(string.Join("\t", Enumerable.Range(1, lastColumn)
                    .Select(c => values != null && values.ContainsKey(c) ? Convert.ToString(values[c]) : string.Empty)));
            }
        }
    }

    /// <summary>
    /// A cell, row, column or the whole sheet; only its column is kept (0 for a row or the sheet).
    /// </summary>
    public class Range
    {
        private readonly _Worksheet sheet;
        private readonly int column;

        internal Range(_Worksheet sheet, int column)
        {
            this.sheet = sheet;
            this.column = column;
            Font = new Font();
            Interior = new Interior();
        }

        public object this[object rowIndex, object columnIndex = null]
        {
            get { return new Range(sheet, columnIndex == null ? 0 : Convert.ToInt32(columnIndex)); }
            set { sheet.SetValue(Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex), value); }
        }

        public Range EntireColumn { get { return new Range(sheet, column); } }

        public Font Font { get; private set; }
        public Interior Interior { get; private set; }
        public object VerticalAlignment { get; set; }
        public object NumberFormat { get; set; }
        public object Style { get; set; }

        public object Activate() { return null; }
        public object Select() { return null; }
        public object AutoFilter(object field, object criteria1, XlAutoFilterOperator op, object criteria2, object visibleDropDown) { return null; }
        public object AutoFit() { return null; }
    }
}
