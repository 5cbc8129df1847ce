using System.Data;

namespace OBDAVIO.Data.WS.Helpers
{
    /// <summary>
    /// Risposta di una chiamata al web service: esito, codice e descrizione dell'errore, dati restituiti.
    /// </summary>
    public class CMDWSXResponse
    {
        public bool Result { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public DataSet DataSet { get; set; }
    }
}
