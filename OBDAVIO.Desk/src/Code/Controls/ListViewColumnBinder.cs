namespace OBDAVIO.Desk.Code.Controls
{
    /// <summary>
    /// Lega una colonna della tabella a una colonna della lista.
    /// </summary>
    public class ListViewColumnBinder
    {
        public string ColumnName { get; private set; }
        public string HeaderName { get; private set; }

        /// <summary>
        /// True se la colonna non è presente nella tabella legata.
        /// </summary>
        public bool WrongBinding { get; set; }

        public ListViewColumnBinder(string columnName, string headerName)
        {
            ColumnName = columnName;
            HeaderName = headerName;
        }
    }
}
