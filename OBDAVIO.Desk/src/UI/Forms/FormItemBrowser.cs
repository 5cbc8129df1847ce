/*
 * Article browser on FormBrowser that exposes its list, tree, column binders and paging selector.
 * Search reloads the data set from the service, filters Item rows by the toolbar text on code or
 * description, rebuilds the pager and refills list and tree. The pager calls back Search(true,
 * true), which reuses the stored text and the data already loaded. The state combo applies the
 * chosen state to the checked articles, and the Excel menu exports the listed or the checked rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OBDAVIO.Data.Utils;
using OBDAVIO.Data.WS;
using OBDAVIO.Data.WS.Helpers;
using OBDAVIO.Desk.Code.Controls;
using OBDAVIO.Desk.Data;
using OBDAVIO.Desk.UI.Controls;
using OBDAVIO.Desk.UI.Controls.ToolStripHost;

namespace OBDAVIO.Desk.UI.Forms
{
    /// <summary>
    /// Elenco degli articoli: filtro, cambio di stato dei record spuntati, esportazione in Excel e
    /// paginazione; l'albero mostra ogni articolo con i suoi allegati.
    /// </summary>
    public class FormItemBrowser : FormBrowser
    {
        private const int RowsPerPage = 10;

        private ToolStrip toolStrip;
        private ToolStripTextBox txtFilter;
        private ToolStripButton btnSearch;
        private ToolStripComboBox cmbState;
        private ToolStripDropDownButton btnExcel;
        private ToolStripMenuItem mnuExcelList;
        private ToolStripMenuItem mnuExcelChecked;
        private SplitContainer splitContainer;
        private OBDAVIOListView lvItems;
        private TreeView tvItems;
        private StatusStrip statusStrip;
        private OBDAVIOToolStripPagingSelector pagingSelector;

        private DataSet dsDb;
        private string lastSearchText = string.Empty;

        private readonly ListViewColumnBinder[] listColumns =
        {
            new ListViewColumnBinder("Code", "Codice"),
            new ListViewColumnBinder("Description", "Descrizione"),
            new ListViewColumnBinder("State", "Stato")
        };

        #region FormBrowser

        public override IEnumerable<ListViewColumnBinder> ListColumns { get { return listColumns; } }

        public override OBDAVIOListView ListResult { get { return lvItems; } }

        public override TreeView TreeResult { get { return tvItems; } }

        public override OBDAVIOToolStripPagingSelector PagingSelector { get { return pagingSelector; } }

        #endregion

        public FormItemBrowser()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Search reads txtFilter, cmbState and
            // statusStrip.
            Search(false);
        }

        /// <summary>
        /// Ricarica gli articoli dal web service (se non refreshOnly) e li elenca filtrati per codice
        /// o descrizione.
        /// </summary>
        public override void Search(bool showLastSearchData, bool refreshOnly = false)
        {
            if (!refreshOnly)
            {
                CMDWSXResponse response = CMDWSXService.Instance.GetDataSet();
                // On a failed response the search stops before dsDb changes, so the rows already
                // listed stay as they were.
                if (!ShowError(response)) return;

                dsDb = response.DataSet;
                dtDb = dsDb.Tables["Item"];

                // Only the first successful load fills the combo, so states that first appear in
                // later loads are not offered.
                if (cmbState.Items.Count == 0)
                {
                    foreach (DataRow dr in QueryUtils.SelectDistinct(dtDb, "State").Rows)
                        cmbState.Items.Add(dr[0].ToString());
                }
            }

            // Paging passes showLastSearchData as true, so text typed into the filter but not yet
            // searched does not change the listed rows.
            if (!showLastSearchData) lastSearchText = txtFilter.Text;
            string text = lastSearchText;
            Func<DataRow, bool> filter = dr => contains(dr, "Code", text) || contains(dr, "Description", text);

            // Una nuova ricerca conta le pagine sulle righe filtrate e riparte dalla prima pagina.
            if (!showLastSearchData)
            {
                if (pagingSelector != null)
                {
                    pagingSelector.Alignment = ToolStripItemAlignment.Left;
                    statusStrip.Items.Remove(pagingSelector);
                }
                // Built from the count of rows that match the filter, not of all rows; its
                // callback refreshes the list without reloading from the service.
                pagingSelector = new OBDAVIOToolStripPagingSelector(dtDb.Rows.Cast<DataRow>().Count(filter), RowsPerPage, () => Search(true, true));
                statusStrip.Items.Add(pagingSelector);
                statusStrip.PerformLayout();
                pagingSelector.Alignment = ToolStripItemAlignment.Right;
            }

            listBind(dtDb, "Id", filteringRowFunc: new[] { filter });
            treeviewBind(dsDb, dsDb.Tables.IndexOf(dtDb));
        }

        private static bool contains(DataRow dr, string columnName, string text)
        {
            // An empty filter matches every row, since IndexOf of an empty string gives 0. A
            // DBNull value reads as an empty string, which only an empty filter matches.
            return DataSetUtils.GetRowValue(dr, columnName).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void cmbState_SelectedIndexChanged(object sender, EventArgs e)
        {
            string caption = cmbState.Text;
            ChangeEntitiesStateByCombo<Item, int>(cmbState.ComboBox, caption, ListResult_CheckedId, id =>
            {
                Item item = new Item();
                // An article that fails to load gives null instead of an item.
                if (!item.Load(id)) return null;
                item.SetPropertyValue("State", caption);
                return item;
            });
        }

        private void InitializeComponent()
        {
            toolStrip = new ToolStrip();
            txtFilter = new ToolStripTextBox();
            btnSearch = new ToolStripButton();
            cmbState = new ToolStripComboBox();
            btnExcel = new ToolStripDropDownButton();
            mnuExcelList = new ToolStripMenuItem();
            mnuExcelChecked = new ToolStripMenuItem();
            splitContainer = new SplitContainer();
            lvItems = new OBDAVIOListView();
            tvItems = new TreeView();
            statusStrip = new StatusStrip();
            SuspendLayout();
            //
            // toolStrip
            //
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripLabel("Filtro:"), txtFilter, btnSearch, new ToolStripSeparator(),
                new ToolStripLabel("Stato spuntati:"), cmbState, new ToolStripSeparator(), btnExcel
            });
            toolStrip.Name = "toolStrip";
            //
            // txtFilter
            //
            txtFilter.Name = "txtFilter";
            txtFilter.TextBox.MinimumSize = new Size(150, 0);
            txtFilter.KeyPress += filterTextes_KeyPress;
            //
            // btnSearch
            //
            btnSearch.Name = "btnSearch";
            btnSearch.Text = "Cerca";
            btnSearch.Click += btnSearch_Click;
            //
            // cmbState
            //
            cmbState.Name = "cmbState";
            cmbState.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbState.SelectedIndexChanged += cmbState_SelectedIndexChanged;
            //
            // btnExcel
            //
            btnExcel.Name = "btnExcel";
            btnExcel.Text = "Excel";
            btnExcel.DropDownItems.AddRange(new ToolStripItem[] { mnuExcelList, mnuExcelChecked });
            mnuExcelList.Name = "mnuExcelList";
            mnuExcelList.Text = "Righe elencate";
            mnuExcelList.Click += (sender, e) => ExportDataSetToExcel();
            mnuExcelChecked.Name = "mnuExcelChecked";
            mnuExcelChecked.Text = "Righe spuntate";
            mnuExcelChecked.Click += (sender, e) => ExportDataSetToExcel(null, true);
            //
            // splitContainer
            //
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Name = "splitContainer";
            splitContainer.Size = new Size(885, 492);
            splitContainer.SplitterDistance = 560;
            splitContainer.Panel1.Controls.Add(lvItems);
            splitContainer.Panel2.Controls.Add(tvItems);
            //
            // lvItems
            //
            lvItems.CheckBoxes = true;
            lvItems.Dock = DockStyle.Fill;
            lvItems.Name = "lvItems";
            //
            // tvItems
            //
            tvItems.Dock = DockStyle.Fill;
            tvItems.Name = "tvItems";
            //
            // statusStrip
            //
            statusStrip.Name = "statusStrip";
            //
            // FormItemBrowser
            //
            Controls.Add(splitContainer);
            Controls.Add(statusStrip);
            Controls.Add(toolStrip);
            Name = "FormItemBrowser";
            Text = "Articoli";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
