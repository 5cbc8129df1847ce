using OBDAVIO.Data.Enum;

namespace OBDAVIO.Data.Model
{
    /// <summary>
    /// Classe contenitore di un'insieme di dati strutturati come un DataRow
    /// </summary>
    public interface ICMD
    {
        /// <summary>
        /// True se il dato è stato caricato dal database
        /// </summary>
        bool Loaded { get; }
        /// <summary>
        /// Ultimo errore accaduto
        /// </summary>
        string LastError { get; }

        /// <summary>
        /// Inserisce o aggiorna il dato a database
        /// </summary>
        /// <returns index="0">True se il datarow è stato inserito</returns>
        /// <returns index="1">Messaggio di errore</returns>
        bool Save();
        /// <summary>
        /// Same as Save, also returning the error text; the return tells whether the row was
        /// inserted.
        /// </summary>
        bool Save(out string errorMessage);

        
        /// <summary>
        /// Imposta un campo del dato con il valore restituito da un core di aggiornamento.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        void SetPropertyValue<T>(string propName, T value, object[] index = null);

        /// <summary>
        /// Restituisce il valore di un campo del dato aggiornabile internamente dalla classe di contenimento
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propName"></param>
        /// <returns></returns>
        T GetPropertyValue<T>(string propName);
    }

}
