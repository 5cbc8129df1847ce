using System.Runtime.CompilerServices;

namespace OBDAVIO.Data.Model
{
    /// <summary>
    /// Classe base degli oggetti il cui identificatore è incrementale alla creazione di essi o che comunque abbiano colonna chiave identificata dalla colonna Id 
    /// </summary>
    public abstract class CMDBaseId : CMDBase<int>
    {
        /// <summary>
        /// Hides the base key name so key lookups on derived records use the "Id" column.
        /// </summary>
        public new const string KeyName = "Id";
        public new int Id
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
