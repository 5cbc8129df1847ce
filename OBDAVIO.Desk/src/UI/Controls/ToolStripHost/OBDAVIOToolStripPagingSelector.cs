using System;
using System.Windows.Forms;
using OBDAVIO.Desk.Code.Controls;

namespace OBDAVIO.Desk.UI.Controls.ToolStripHost
{
    /// <summary>
    /// Elenco a discesa delle pagine: la pagina scelta diventa la pagina delle opzioni di paginazione.
    /// </summary>
    public class OBDAVIOToolStripPagingSelector : OBDAVIOToolStripControlHost<ComboBox>
    {
        public ListViewPagingOptions Options { get; private set; }

        public bool HasSkip { get { return Options.HasSkip; } }
        public int RowId { get { return Options.RowId; } }
        public int RowsPerPage { get { return Options.RowsPerPage; } }

        public OBDAVIOToolStripPagingSelector(int totalRows, int rowsPerPage, Action onChanged)
            : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "PagingSelector")
        {
            Options = new ListViewPagingOptions(totalRows, rowsPerPage, onChanged, fillPages);
            fillPages(Options.TotalPages);
            Control.SelectedIndexChanged += (sender, e) => Refresh();
        }

        private void fillPages(int totalPages)
        {
            Control.Items.Clear();
            for (int i = 1; i <= totalPages; i++) Control.Items.Add(i);
            if (totalPages > 0) Control.SelectedIndex = 0;
        }

        /// <summary>
        /// Porta la pagina scelta nelle opzioni solo se è cambiata.
        /// </summary>
        public void Refresh()
        {
            if (Control.SelectedIndex > -1 && Control.SelectedIndex != Options.PageId)
                Options.PageId = Control.SelectedIndex;
        }
    }
}
