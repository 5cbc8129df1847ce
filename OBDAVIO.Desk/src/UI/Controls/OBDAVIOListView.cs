/*
 * A details-mode ListView with full-row selection that fills itself from data rows. ListBind
 * rebuilds the headers from the column binders, writes one item per row tagged with the row's key
 * values, and flags each binder whose column the rows lack.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using OBDAVIO.Data.Utils;
using OBDAVIO.Desk.Code.Controls;
using OBDAVIO.Desk.Data;

namespace OBDAVIO.Desk.UI.Controls
{
    public class OBDAVIOListView : ListView
    {
        public OBDAVIOListView()
        {
            View = View.Details;
            FullRowSelect = true;
        }

        /// <summary>
        /// Ricrea le intestazioni e aggiunge un elemento per riga; con le checkbox la prima colonna
        /// contiene la chiave.
        /// </summary>
        public void ListBind(IEnumerable<DataRow> rows, string ckField, string ckField2, IEnumerable<ListViewColumnBinder> columnsBinderList)
        {
            Columns.Clear();
            if (CheckBoxes) Columns.Add(ckField);
            foreach (ListViewColumnBinder cb in columnsBinderList)
            {
                // Flags are cleared before any row is read. After the call, WrongBinding is true
                // only for binders whose column was missing in a row, and with no rows every flag
                // stays false.
                cb.WrongBinding = false;
                Columns.Add(cb.HeaderName);
            }

            foreach (DataRow dr in rows)
            {
                List<string> cells = new List<string>();
                if (CheckBoxes) cells.Add(DataSetUtils.GetRowValue(dr, ckField));
                foreach (ListViewColumnBinder cb in columnsBinderList)
                {
                    if (dr.Table.Columns.Contains(cb.ColumnName))
                        cells.Add(DataSetUtils.GetRowValue(dr, cb.ColumnName));
                    else
                    {
                        cb.WrongBinding = true;
                        cells.Add(string.Empty);
                    }
                }
                // The tag reads dr[ckField] even without checkboxes, so ckField must be a column
                // of every row. ckField2 is optional: when it is empty, the second key is null.
                Items.Add(new ListViewItem(cells.ToArray())
                {
                    Tag = new RowItemContext(dr[ckField], string.IsNullOrEmpty(ckField2) ? null : dr[ckField2])
                });
            }
        }

        public void AutoResizeColumns(bool byHeader)
        {
            AutoResizeColumns(byHeader ? ColumnHeaderAutoResizeStyle.HeaderSize : ColumnHeaderAutoResizeStyle.ColumnContent);
        }
    }
}
