/*
 * Base form for browse screens. Subclasses override ListResult, TreeResult, ListColumns,
 * PagingSelector and Search, and this class supplies the shared plumbing around them. listBind
 * filters rows by row state and predicates, pages them, and hands them to the list view's own
 * ListBind. Each item's Tag then holds a RowItemContext whose Id and Id2 feed the selection and
 * checked helpers. Bulk state changes build entities from those keys, save them through
 * SaveAndShowAlert and re-run Search. The current list can also be copied into a DataTable and
 * from there into a new Excel workbook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using OBDAVIO.Data.Model;
using OBDAVIO.Data.Utils;
using OBDAVIO.Data.WS.Helpers;
using OBDAVIO.Desk.Code.Controls;
using OBDAVIO.Desk.Code.Enums;
using OBDAVIO.Desk.Code.Utils;
using OBDAVIO.Desk.Data;
using OBDAVIO.Desk.UI.Controls;
using OBDAVIO.Desk.UI.Controls.ToolStripHost;
using OBDAVIO.Lib.Helpers;
using Excel = Microsoft.Office.Interop.Excel;

namespace OBDAVIO.Desk.UI.Forms
{
    public class FormBrowser : FormBase
    {
        public DataTable dtDb { get; set; }

        /// <summary>
        /// Colonne da rappresentare.
        /// </summary>
        public virtual IEnumerable<ListViewColumnBinder> ListColumns { get { return null; } }

        /// <summary>
        /// Record selezionati.
        /// </summary>
        protected IEnumerable<int> ListResult_SelectedId
        {
            // Casts each selected item's Tag to RowItemContext and parses its Id as int. The query
            // is lazy, so a wrong Tag type or a non-numeric Id only throws when the result is
            // enumerated.
            get
            { return from lT in ListResult.SelectedItems.OfType<ListViewItem>().Select(l => (RowItemContext)l.Tag) select int.Parse(lT.Id.ToString()); }
        }
        /// <summary>
        /// Record selezionati.
        /// </summary>
        protected IEnumerable<int> ListResult_CheckedId
        {
            // Same parsing as the selected-id query, but over every item with Checked set, whether
            // or not it is selected.
            get
            { return from lT in ListResult.Items.OfType<ListViewItem>().Where(l => l.Checked).Select(l => (RowItemContext)l.Tag) select int.Parse(lT.Id.ToString()); }
        }
        /// <summary>
        /// Record selezionati.
        /// </summary>
        protected IEnumerable<int> ListResult_SelectedId2
        {
            // Same as ListResult_SelectedId but parses Id2 instead of Id.
            get
            { return from lT in ListResult.SelectedItems.OfType<ListViewItem>().Select(l => (RowItemContext)l.Tag) select int.Parse(lT.Id2.ToString()); }
        }

        /// <summary>
        /// Record spuntati.
        /// </summary>
        protected IEnumerable<string> ListResult_CheckedCode
        {
            // Returns the Id text of checked items without parsing, so non-numeric codes pass
            // through.
            get
            { return (from l in ListResult.Items.OfType<ListViewItem>()
                      where l.Checked
                      select ((RowItemContext)l.Tag).Id.ToString()); }
        }
        /// <summary>
        /// Record selezionati.
        /// </summary>
        protected IEnumerable<string> ListResult_SelectedCode
        {
            get
            { return from l in ListResult.SelectedItems.OfType<ListViewItem>() select ((RowItemContext)l.Tag).Id.ToString(); }
        }
        /// <summary>
        /// Record selezionati.
        /// </summary>
        protected IEnumerable<string> ListResult_SelectedCode2
        {
            get
            { return from l in ListResult.SelectedItems.OfType<ListViewItem>() select ((RowItemContext)l.Tag).Id2.ToString(); }
        }

        /// <summary>
        /// Record selezionato.
        /// </summary>
        public string ListResult_SelectedRowCode
        {
            get
            {
                // ElementAt(0) throws when nothing is selected; the catch turns that, or any cast
                // failure, into null. With several items selected, the first in SelectedItems
                // order wins.
                try { return ListResult_SelectedCode.ElementAt(0); }
                catch { return null; }
            }
        }
        /// <summary>
        /// Record selezionato.
        /// </summary>
        public int ListResult_SelectedRowId
        {
            get
            {
                // Returns -1 when no item is selected or the first selected Id can't be parsed as
                // int.
                try { return ListResult_SelectedId.ElementAt(0); }
                catch { return -1; }
            }
        }
        /// <summary>
        /// Record selezionato.
        /// </summary>
        public string ListResult_SelectedRowCode2
        {
            get
            {
                try { return ListResult_SelectedCode2.ElementAt(0); }
                catch { return null; }
            }
        }
        /// <summary>
        /// Record selezionato.
        /// </summary>
        public int ListResult_SelectedRowId2
        {
            get
            {
                try { return ListResult_SelectedId2.ElementAt(0); }
                catch { return -1; }
            }
        }

        public virtual OBDAVIOListView ListResult
        {
            get
            {
                // At design time the designer gets null, so the form can be opened there. At run
                // time a subclass must override this, or every access throws, including in the
                // resize handlers and listBind.
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return null;
                else throw new InvalidOperationException("ListResult deve essere ridefinita.");
            }
        }

        public virtual TreeView TreeResult
        {
            get
            {
                // Same design-time rule as ListResult.
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return null;
                else throw new InvalidOperationException("TreeResult deve essere ridefinita.");
            }
        }

        /// <summary>
        /// Null means no paging, and listBind then binds every filtered row.
        /// </summary>
        public virtual OBDAVIOToolStripPagingSelector PagingSelector { get { return null; } }

        public FormBrowser()
            : base()
        {
            InitializeComponent();
        }
        
        public FormBrowser(CMDGUIFormMode mode)
            : base(mode)
        {
            InitializeComponent();
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            // Columns are re-fitted after a manual resize, a maximize or a restore. Each of these
            // goes through ListResult, so it needs the subclass override.
            ListResult.AutoResizeColumns(false);
        }
        public override void OnSizeMaximized(object sender, EventArgs e)
        {
            base.OnSizeMaximized(sender, e);
            ListResult.AutoResizeColumns(false);            
        }
        public override void OnSizeRestored(object sender, EventArgs e)
        {
            base.OnSizeRestored(sender, e);
            ListResult.AutoResizeColumns(false);
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            Search(false, false);
        }
        protected void filterTextes_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in a filter text box starts a fresh search, the same as the search button.
            if (e.KeyChar == '\r')
                Search(false, false);
        }
        /// <summary>
        /// Empty here, so subclasses do the querying and binding. ChangeEntitiesStateByCombo calls
        /// it with showLastSearchData true to reload after saving.
        /// </summary>
        public virtual void Search(bool showLastSearchData, bool refreshOnly = false)
        {
        }


        /// <summary>
        /// Mostra le notifiche di errore in una msg box dopo il salvataggio
        /// </summary>
        /// <param name="entity"></param>
        public virtual void SaveAndShowAlert(ICMD entity)
        {
            // A successful save that still leaves LastError set is shown as a warning. A failed
            // save is reported through the log utility instead of a plain message box.
            if (entity.Save())
            {
                if (string.IsNullOrEmpty(entity.LastError))
                    MessageBox.Show("Record modificato con successo.", "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(entity.LastError, "Warning ed avvenuto salvataggio!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else LogUtils.Instance.ReportError("Errore in fase di salvataggio.\nRipetere l'operazione.", entity.LastError);
        }

        /// <summary>
        /// Salva le entity una per una e riporta gli errori di quelle non salvate
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entities"></param>
        public virtual void SaveAndShowAlert<T>(IEnumerable<T> entities)
            where T : CMDBase
        {
            // Collects one line per entity that failed or saved with a warning. The line is
            // labelled with Id if usable, otherwise Code, otherwise nothing.
            List<String> errors = new List<string>();
            foreach (var it in entities)
            {
                // An entity counts as failed when Save returns false or leaves LastError
                // non-empty.
                if (!it.Save() || !string.IsNullOrEmpty(it.LastError))
                {
                    bool cont = true;
                    try
                    {
                        // If Id is below 1 (e.g. 0) or reading it throws, cont becomes false and
                        // the Code property is tried next.
                        int id = it.GetPropertyValue<int>("Id");
                        if(id < 1) cont = false;
                        else errors.Add(id + " - " + it.LastError);
                    }
                    catch (Exception ex) { cont = false; }

                    if (!cont)
                    {
                        try
                        {
                            string code = it.GetPropertyValue<string>("Code");
                            if (string.IsNullOrEmpty(code)) cont = false;
                            else
                            {
                                errors.Add(code + " - " + it.LastError);
                                // cont is set back to true so the unlabelled fallback line below
                                // is not added as well.
                                cont = true;
                            }
                        }
                        catch (Exception ex) { }
                    }

                    // With neither a usable Id nor a Code, the line is just " - " followed by the
                    // error.
                    if (!cont)
                        errors.Add(" - " + it.LastError);
                }
            }
            if (errors.Count == 0)
                MessageBox.Show("Records modificati con successo.", "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
            {
                // The failures are joined one per line, shown to the user and also sent to the
                // log.
                MessageBox.Show("Alcuni records non sono stati modificati:"+Environment.NewLine + string.Join(Environment.NewLine, errors.ToArray()), "Informazione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                LogUtils.Instance.ReportError("Errore in fase di salvataggio:"+Environment.NewLine + string.Join(Environment.NewLine, errors.ToArray()), null);
            }
        }

        public virtual bool ShowNotificationConfirmation(DataSet ds)
        {
            // Flattens the rows of every table. The query is deferred, so it is re-run for each of
            // the three counts below.
            var drAll = from dt in ds.Tables.Cast<DataTable>() from dr in dt.Rows.Cast<DataRow>() select dr;

            // Deleted rows are not counted in any of the three figures. Returns true only when the
            // user presses OK.
            return MessageBox.Show("Verranno aggiunti " + drAll.Where(drDb => (drDb.RowState == DataRowState.Added)).Count() + ", "+ Environment.NewLine+
                            "modificati " + drAll.Where(drDb => (drDb.RowState == DataRowState.Modified)).Count() + ", "+ Environment.NewLine+
                            "inalterati " + drAll.Where(drDb => (drDb.RowState == DataRowState.Unchanged)).Count() + " records.",
                            " Procedere?", MessageBoxButtons.OKCancel) == DialogResult.OK;
        }
        public virtual bool ShowError(CMDWSXResponse response)
        {
            // The error code and description are shown only on failure. The response's Result is
            // returned so callers can branch on it.
            if (!response.Result)
                MessageBox.Show("codice: " + response.ErrorCode + Environment.NewLine + response.ErrorDescription, "Si è verificato un errore!");
            return response.Result;
        }
        /// <summary>
        /// Applies the state picked in cb to the entities behind entitiesKeys. After a Yes
        /// confirmation, editEntityFunc builds each entity to save, skipping null results; all are
        /// saved with SaveAndShowAlert and the list is reloaded with Search(true). Returns true
        /// only when the user confirmed. Nothing happens while no combo item is selected.
        /// </summary>
        protected bool ChangeEntitiesStateByCombo<T, K>(ComboBox cb, string caption, IEnumerable<K> entitiesKeys, Func<K, T> editEntityFunc)
            where T : CMDBase, new()
        {
            bool changed = false;

            if (cb.SelectedIndex > -1)
            {
                // entitiesKeys is enumerated several times (two Count calls and the loop), so a
                // lazy query such as ListResult_CheckedId is re-evaluated each time.
                if (entitiesKeys.Count() > 0)
                {
                    if (MessageBox.Show("Si è sicuri di voler modificare lo stato dei " + entitiesKeys.Count() + " record selezionati in '" + caption + "'?", "Modifica", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        List<T> lst = new List<T>();
                        foreach (K it in entitiesKeys)
                        {
                            if (editEntityFunc != null)
                            {
                                T en = editEntityFunc.Invoke(it);
                                if (en != null) lst.Add(en);
                            }
                        }
                        // Runs even when every key produced null; with an empty list it reports
                        // success.
                        SaveAndShowAlert(lst);
                        changed = true;
                        Search(true);
                    }
                }
                
                // The combo is cleared whether or not the user confirmed, so it works as a
                // one-shot action picker, and focus returns to the list.
                cb.SelectedIndex = -1;
                ListResult.Focus();
            }

            return changed;
        }
        /// <summary>
        /// Builds an all-string table with one column per ListColumns entry. It is filled from the
        /// sub-item texts of every item, or only of the checked ones.
        /// </summary>
        public DataTable ExportListResultToDataSet(bool onlyChecked)
        {
            DataTable dtExport = new DataTable();
            foreach (string colName in ListColumns.Select(ch=>ch.ColumnName))
            {
                dtExport.Columns.Add(colName);
            }
            // A checked-only export needs checkbox mode; otherwise this throws before any row is
            // read.
            if (onlyChecked && !ListResult.CheckBoxes) throw new Exception("Si è scelto di esportare solo gli elementi selezionati previa checkbox ma la listview non è abilitata per le checkbox");
            var source = ListResult.Items.OfType<ListViewItem>();
            if (onlyChecked) source = source.Where(lvi => lvi.Checked);

            foreach (ListViewItem item in source)
            {
                // Sub-item texts go into the table's columns by position, in ListColumns order.
                dtExport.Rows.Add(item.SubItems.OfType<ListViewItem.ListViewSubItem>()
                    .Skip(ListResult.CheckBoxes ? 1 : 0)//salta alla prima colonna dopo ID qunado ci sono i checkBox
                    .Select(r => r.Text).ToArray());//esporta la riga corrente
            }
            return dtExport;
        }
        /// <summary>
        /// Opens a hidden Excel instance and writes dt into a new workbook, using the current list
        /// export when dt is null. The header row is styled and filtered, then Excel is shown and
        /// handed to the user. Excel is quit only when an exception reaches the catch; otherwise it
        /// stays running.
        /// </summary>
        public void ExportDataSetToExcel(DataTable dt = null, bool onlyChecked = false)
        {
            Excel.Application oApp = null;
            try
            {
                if(dt == null)
                    dt = ExportListResultToDataSet(onlyChecked);

                oApp = new Excel.ApplicationClass();
                oApp.Visible = false;
                Excel._Workbook oWb = oApp.Workbooks.Add(Missing.Value);
                Excel._Worksheet oSheet = oWb.ActiveSheet as Excel._Worksheet;

                Excel.Range headerRange = null;
                try
                {
                    // Header styling is best-effort: a failure here is swallowed and the export
                    // goes on.
                    headerRange = (oSheet.Rows[1]) as Excel.Range;
                    headerRange.Font.Bold = true;
                    headerRange.VerticalAlignment =
                       Excel.XlVAlign.xlVAlignCenter;
                    headerRange.Interior.Color =
                        System.Drawing.ColorTranslator.ToWin32(System.Drawing.Color.Yellow);
                }
                catch { }

                // Excel indices are 1-based, so row 1 holds headers and data starts at row 2. The
                // sheet is filled column by column, and rowIdx is reset after each one. For
                // example, with 3 rows, column 1 gets cells (2,1) to (4,1), then rowIdx goes back
                // to 2 for column 2.
                int rowIdx = 2, colIdx = 1;
                foreach (DataColumn dc in dt.Columns)
                {
                    string col = dc.ColumnName;
                    oSheet.Cells[1, colIdx] = col;
                    (oSheet.Cells[1, colIdx] as Excel.Range).EntireColumn.NumberFormat = "@";//premessa imposta la colonna a text per non adottare dei criter di formattazone, in seguito assegnata la relativa riga (dato caricato) di tipo text
                    foreach (DataRow dr in dt.Rows)
                        oSheet.Cells[rowIdx++, colIdx] = dr[col].ToString();
                    ++colIdx;
                    rowIdx = 2;
                }

                // Adds a named style to the new workbook, which is applied to the header row just
                // below.
                var headerStyle = oWb.Styles.Add("CaptionsRowStyle", Missing.Value);

                headerStyle.Font.Name = "Verdana";
                headerStyle.Font.Size = 12;
                headerStyle.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);
                headerStyle.Font.Italic = true;

                headerStyle.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Orange);
                headerStyle.Interior.Pattern = Excel.XlPattern.xlPatternSolid;

                headerRange.Style = "CaptionsRowStyle";

                try
                {
                    headerRange.Activate();
                    headerRange.Select();
                    // Turns on AutoFilter for the header row and fits column widths; failures here
                    // are ignored, as with the header styling.
                    headerRange.AutoFilter(1, Missing.Value, Excel.XlAutoFilterOperator.xlAnd, Missing.Value, true);
                    headerRange.EntireColumn.AutoFit();
                }
                catch { }
                
                // Excel is made visible and given to the user only after everything is written,
                // and it stays open after this method returns.
                oApp.Visible = true;
                oApp.UserControl = true;
            }
            catch (Exception ex)
            {
                // Any interop failure is logged here and never reaches the caller; the hidden Excel
                // instance is closed without asking to save.
                if (oApp != null)
                {
                    oApp.DisplayAlerts = false;
                    oApp.Quit();
                }
                LogUtils.Instance.ReportError(ex.Message);
            }
        }
        /// <summary>
        /// Picks the source rows from dt, either all of them or those matching selectFilter in
        /// DataTable.Select expression syntax. Everything else is forwarded to the row-based
        /// overload.
        /// </summary>
        protected void listBind(DataTable dt, string _ckField = null, string _ckField2 = null, string selectFilter = null, ListView _listView = null, IEnumerable<ListViewColumnBinder> _columnsBinderList = null, DataRowState? rowStateFilter = null, IEnumerable<Func<DataRow, bool>> filteringRowFunc = null)
        {
            if (string.IsNullOrEmpty(selectFilter))
                listBind((from y in dt.Rows.Cast<DataRow>() select y),       _ckField, _ckField2, _listView, _columnsBinderList, rowStateFilter, filteringRowFunc);
            else listBind((from y in dt.Select(selectFilter) select y), _ckField, _ckField2, _listView, _columnsBinderList, rowStateFilter, filteringRowFunc);
        }
        /// <summary>
        /// Binds rows into a list view. Missing arguments default to ListResult and ListColumns,
        /// and a missing key field defaults to the first binder's column. Rows are narrowed by row
        /// state and predicates, then paged, and the rows that remain are bound in one
        /// layout-suspended pass.
        /// </summary>
        protected void listBind(IEnumerable<DataRow> _rows, string _ckField = null, string _ckField2 = null, ListView _listView = null, IEnumerable<ListViewColumnBinder> _columnsBinderList = null, DataRowState? rowStateFilter = null, IEnumerable<Func<DataRow, bool>> filteringRowFunc = null)
        {
            if (_listView == null) _listView = ListResult;
            if (_columnsBinderList == null) _columnsBinderList = ListColumns;
            // Needs at least one column binder, since ElementAt(0) throws on an empty list.
            if (string.IsNullOrEmpty(_ckField)) _ckField = _columnsBinderList.ElementAt(0).ColumnName;

            // The list must be a OBDAVIOListView, because obdavioListView is used below without a
            // null check.
            var obdavioListView = _listView as OBDAVIOListView;

            var rows = _rows;

            if (rowStateFilter != null)
                rows = rows.Where(drDb => (drDb.RowState == rowStateFilter.Value));
            // !Any(f => !f(row)) keeps a row only when every predicate returns true for it.
            if (filteringRowFunc != null && filteringRowFunc.Count() > 0)
                rows = rows.Where(drDb => !filteringRowFunc.Any(frf => !frf(drDb)));

            // Paging is applied after filtering, so offsets count filtered rows. For example,
            // RowId 50 with RowsPerPage 25 binds filtered rows 51 to 75. Refresh runs before
            // HasSkip, RowId and RowsPerPage are read, and a RowsPerPage of 0 or less means no
            // cap.
            if (PagingSelector != null)
            {
                PagingSelector.Refresh();
                if (PagingSelector.HasSkip) rows = rows.Skip(PagingSelector.RowId);
                if (PagingSelector.RowsPerPage > 0) rows = rows.Take(PagingSelector.RowsPerPage);
            }

            obdavioListView.SuspendLayout();

            // Existing items are cleared first, so each call replaces the list content rather than
            // appending to it.
            obdavioListView.Items.Clear();

            obdavioListView.ListBind(rows, _ckField, _ckField2, _columnsBinderList);

            if(ListResult != null) ListResult.AutoResizeColumns(false);
            else _listView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

            obdavioListView.ResumeLayout(true);

            // Any binder with WrongBinding set is listed as "column (header)" in a single warning
            // box.
            if (_columnsBinderList.Any(cb => cb.WrongBinding))
            {
                MessageBox.Show(string.Join(Environment.NewLine, _columnsBinderList.Where(cb => cb.WrongBinding).Select(cb => string.Format("{0} ({1})", cb.ColumnName, cb.HeaderName)).ToArray()), "Attenzione: errore di binding al dataset!");
            }

            isFirstBinding = false;
        }

        private bool isFirstBinding = true;

        /// <summary>
        /// Rebuilds the tree from the table at index idMainTable. Each row becomes a top-level node
        /// labelled with its values joined by " - ". Under it goes one child node per related row
        /// across all of the table's child relations. Only one level of children is added.
        /// </summary>
        protected void treeviewBind(DataSet ds, int idMainTable, TreeView tv = null)
        {
            if (tv == null) tv = TreeResult;

            DataTable tab = ds.Tables[idMainTable];

            tv.Nodes.Clear();
            foreach (DataRow r1 in tab.Rows)
            {
                TreeNode firstNode = new TreeNode(DataSetUtils.SerializeValues(r1, " - "));
                foreach (DataRelation rel in tab.ChildRelations)
                {
                    foreach (DataRow r2 in r1.GetChildRows(rel))
                        firstNode.Nodes.Add(DataSetUtils.SerializeValues(r2, " - "));
                }
                tv.Nodes.Add(firstNode);
            }
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // FormBrowser
            //
            ClientSize = new Size(885, 539);
            Name = "FormBrowser";
            ResumeLayout(false);
        }
    }
}
