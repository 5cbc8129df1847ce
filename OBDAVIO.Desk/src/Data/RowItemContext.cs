namespace OBDAVIO.Desk.Data
{
    /// <summary>
    /// Chiavi della riga rappresentata da un elemento della lista.
    /// </summary>
    public class RowItemContext
    {
        public object Id { get; private set; }
        public object Id2 { get; private set; }

        public RowItemContext(object id, object id2)
        {
            Id = id;
            Id2 = id2;
        }
    }
}
