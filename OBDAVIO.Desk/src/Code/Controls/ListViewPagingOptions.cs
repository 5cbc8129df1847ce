/*
 * Holds paging state for a list view: total rows, page size and the current zero-based page, from
 * which the page count and first-row offset are derived. Setting PageId raises OnChanged, and
 * setting RowsPerPage also resets the page and reports the new page count.
 */
using System;

namespace OBDAVIO.Desk.Code.Controls
{
    public class ListViewPagingOptions
    {
        public Action OnChanged = null;
        public Action<int> OnRowsPerPageChanged = null;

        private int _RowsPerPage = 0;
        public int RowsPerPage
        {
            get { return _RowsPerPage; }
            set 
            {
                _RowsPerPage = value;
                // Any page-size change returns to the first page (0); OnChanged fires here, before
                // OnRowsPerPageChanged receives the new page count.
                this.PageId = 0;                

                if (this.OnRowsPerPageChanged != null) this.OnRowsPerPageChanged(this.TotalPages);                
            }
        }

        private int _TotalRows = 0;
        public int TotalRows
        {
            get { return _TotalRows; }
            private set { _TotalRows = value; }
        }

        private int _PageId = 0;
        public int PageId
        {
            get { return _PageId; }
            set 
            {
                _PageId = value;
                if (this.OnChanged != null) this.OnChanged();
            }
        }

        public int TotalPages
        {
            get
            {
                // Ceiling division: 25 rows at 10 per page gives 3, and zero rows gives 0; a page
                // size of zero or less counts as one page.
                if (this.RowsPerPage > 0)
                    return (int)Math.Ceiling((double)this.TotalRows / this.RowsPerPage);
                else
                    return 1;
            }
        }

        public int RowId
        {
            get
            {
                // Offset of the current page's first row, e.g. page 2 at 10 per page starts at row
                // 20.
                return this.RowsPerPage * this.PageId;
            }
        }


        public bool HasSkip
        {
            get
            {
                // True on any page after the first.
                return this.PageId > 0;
            }
        }


        public ListViewPagingOptions(int totalRows, int rowsPerPage, Action _OnChanged, Action<int> _OnRowsPerPageChanged)
        {
            this.TotalRows = totalRows;
            // Runs before the callbacks are assigned, so construction raises neither callback.
            this.RowsPerPage = rowsPerPage;
            this.OnRowsPerPageChanged = _OnRowsPerPageChanged;
            this.OnChanged = _OnChanged;
        }
    }
}
