using System.Runtime.CompilerServices;

namespace OBDAVIO.Data.Model
{
    /// <summary>
    /// Classe base degli oggetti il cui identificatore è incrementale alla creazione di essi o che comunque abbiano colonna chiave identificata dalla colonna Id 
    /// </summary>
    public abstract class CMDBaseId : CMDBase<int>
    {
        /// <summary>
        /// Name of the key column, returned by KeyNameP.
        /// </summary>
        public const string KeyName = "Id";
        public int Id
        {
            get { return KeyValue; }
            set { KeyValue = value; }
        }
        /// <summary>
        /// Supplies the key column name to the base through this override.
        /// </summary>
        protected override string KeyNameP { get { return KeyName; } }

        public CMDBaseId() { }
        public CMDBaseId(int id) : base(id) { }
        
    }
}
