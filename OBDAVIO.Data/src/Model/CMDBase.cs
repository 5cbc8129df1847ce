/*
 * Base for entities that are loaded and saved through CMDWSXResponse results, reporting failures
 * through LastError and return values instead of exceptions. load resets the entity, runs the
 * supplied fetch and hands the first row of the first table to Load, which sets the flags and the
 * key through setKey. Save calls saveEntity, keeps the response and, on success, marks the entity
 * Outdated and refreshes its key from the returned row. CMDBase<K> keeps a typed key read from the
 * column named by KeyNameP, and CMDBaseCode uses a string key in the "Code" column. Reflection
 * helpers read and write public instance properties by name.
 */
#region

using System;
using System.Data;
using System.Reflection;
using OBDAVIO.Data.WS.Helpers;

#endregion

namespace OBDAVIO.Data.Model
{
    public abstract class CMDBase : ICMD
    {
        #region Protected Functions

        /// <summary>
        /// Text of the key, used only in Save's error messages; each call there is wrapped in a
        /// try, so a failing getKey leaves the Id text empty.
        /// </summary>
        protected abstract string getKey();

        protected abstract void setKey(DataRow dr);

        /// <summary>
        /// Clears the entity's state; load calls it before fetching and again after an exception,
        /// so a failed load leaves the data reset.
        /// </summary>
        protected abstract void ResetData();
        protected abstract CMDWSXResponse saveEntity();

        #endregion

        #region Public properties

        public string LastError { get; protected set; }

        public CMDWSXResponse response { get; protected set; }
        /// <summary>
        /// Save treats a failed response whose ErrorCode is below this value as a warning: with the
        /// default 100, code 50 gives "WARNING: " and Save returns true, while code 100 gives
        /// "ERRORE: " and Save returns false.
        /// </summary>
        public virtual int WarningCode { get { return 100; } }

        /// <summary>
        /// Set true by a successful Save and false by Load, so true means the entity was saved
        /// after its data was last loaded.
        /// </summary>
        public bool Outdated { get; protected set; }
        public bool Loaded { get; protected set; }

        #endregion
        
        public CMDBase()
        {
            LastError = string.Empty;
        }

        //实现对属性值设置与获取
        public void SetPropertyValue<T>(string propName, T value, object[] index = null)
        {
            // An empty or null name is ignored without error; an unknown name throws
            // ArgumentException below.
            if (string.IsNullOrEmpty(propName)) return;

            PropertyInfo prop = GetProperty(propName);
            if (prop == null) throw new ArgumentException("CMDBase:SetPropertyValue -> propName not valid!");

            // Convert.ChangeType converts the value to the property's type, e.g. the string "5" to
            // an int property; a value it cannot convert makes it throw.
            prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType), index);
        }

        public T GetPropertyValue<T>(string propName)
        {
            if (string.IsNullOrEmpty(propName)) return default(T);

            // An unknown name makes GetProperty return null, so this line throws a
            // NullReferenceException rather than the ArgumentException of SetPropertyValue.
            return (T) Convert.ChangeType(GetProperty(propName).GetValue(this, null), typeof(T));
        }

        //实现动态获取单个属性
        public PropertyInfo GetProperty(string propName)
        {
            // Matches only public instance properties, including inherited ones, with a
            // case-sensitive name.
            return GetType().GetProperty(propName,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField);
        }

        public PropertyInfo[] GetProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance |
                                           BindingFlags.GetField | BindingFlags.SetField);
        }

        /// <summary>
        /// Returns true only when the response succeeds and its first row is loaded; an exception
        /// from loadFunc or from reading that row (e.g. an empty table) is caught, resets the data
        /// and stores its message in LastError.
        /// </summary>
        protected bool load(Func<CMDWSXResponse> loadFunc)
        {
            try
            {
                ResetData();

                CMDWSXResponse res = loadFunc.Invoke();

                if (res.Result == false)
                {
                    LastError = res.ErrorDescription;

                    return false;
                }

                else LastError = string.Empty;

                // first row only
                // set data
                Load(res.DataSet.Tables[0].Rows[0]);

                return true;
            }
            catch (Exception ex)
            {
                ResetData();

                LastError = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Overrides must call this base method so the flags are set and the key is read from the
        /// row.
        /// </summary>
        public virtual void Load(DataRow dr)
        {
            // set flags
            Outdated = false;
            Loaded = true;

            // set key data !!!! !!! ! ! !
            setKey(dr);
        }

        public bool Save()
        {
            string err;
            return Save(out err);
        }

        /// <summary>
        /// Returns true on success and also on a warning, false on an error or exception;
        /// errorMessage is empty only on success, while LastError is cleared at the start and holds
        /// the message otherwise.
        /// </summary>
        public bool Save(out string errorMessage)
        {
            LastError = string.Empty;

            bool result = false;

            try
            {
                try
                {
                    /*
                     * SAVE ENTITY
                     */

                    // actually save
                    CMDWSXResponse res = saveEntity();

                    // set response
                    response = res;

                    // check query result
                    if (res.Result)
                    {
                        // After this, when the response carries at least one row, the key is taken
                        // from its first row, so a key assigned during the save reaches the
                        // entity.
                        Outdated = true;
                    }
                    else
                    {
                        bool areWarnings = false;

                        if (res.ErrorCode < WarningCode)
                        {
                            errorMessage = "WARNING: ";
                            areWarnings = true;
                        }
                        else
                            errorMessage = "ERRORE: ";

                        string keyValue = "";
                        // getKey can throw (e.g. a null key in CMDBase<K>), which must not hide
                        // the save error, so the Id is left empty instead.
                        try { keyValue = getKey(); }
                        catch { }

                        errorMessage += string.Format("durante il salvataggio dell'entità di tipo '{0}' con Id: {1}.{2}Descrizione errore: {3}.",
                                                       GetType().Name, keyValue, Environment.NewLine, res.ErrorDescription);

                        LastError = errorMessage;

                        // A warning still reports true, so callers only learn of it through
                        // errorMessage or LastError.
                        return areWarnings;
                    }

                    /*
                     * SET KEY  !!! !! ! !!
                     */

                    if (res.DataSet.Tables.Count > 0 && res.DataSet.Tables[0].Rows.Count > 0)
                        setKey(res.DataSet.Tables[0].Rows[0]);

                    errorMessage = string.Empty;
                    // the end
                    result = true;
                }
                catch (Exception ex)
                {
                    string keyValue = "";
                    try { keyValue = getKey(); }
                    catch { }

                    // Exceptions thrown by saveEntity or while reading the response end here and
                    // become a false result with the exception type and message.
                    string er = "EXCEPTION al salvataggio dell'entità di tipo '" + GetType().Name + "' con Id: " + keyValue + "." + Environment.NewLine
                                + "Tipo eccezione: " + ex.GetType().Name + ", messaggio: " + ex.Message;
                    LastError = er;

                    errorMessage = er;

                    result = false;
                }
            }
            finally
            {
            }

            return result;
        }

        public abstract bool Delete();
    }

    /// <summary>
    /// Adds a key of type K kept in KeyValue; setKey reads it from the column named by KeyNameP and
    /// ResetData sets it back to default(K).
    /// </summary>
    public abstract class CMDBase<K> : CMDBase, ICMD
    {
        // default(my_type) refers to a value null in case of reference type or byte/int/short etc. in case of value type.
        internal K KeyValue { get; set; }

        // key column name  !!!!!!!
        protected abstract string KeyNameP { get; }

        protected abstract CMDWSXResponse deleteEntity();

        public CMDBase() : base()
        {
        }

        public CMDBase(K keyValue) : this()
        {
            KeyValue = keyValue;
        }

        protected override string getKey()
        {
            // With a reference type K and no key set, KeyValue is null and this throws; Save's
            // callers of getKey catch that.
            return KeyValue.ToString();
        }

        protected override void setKey(DataRow dr)
        {
            // A row without the key column leaves KeyValue unchanged; the cast unboxes the cell,
            // so it throws when the cell is DBNull or its type is not exactly K, e.g. an int cell
            // with K of long.
            if (dr != null && dr.Table.Columns.Contains(KeyNameP))
                KeyValue = (K) dr[KeyNameP];
        }

        public virtual CMDBase<K> Clone(K newKeyValue)
        {
            return null;
        }

        protected override void ResetData()
        {
            KeyValue = default(K);
        }

        public override bool Delete()
        {
            string err;
            return Delete(out err);
        }

        // un po' ridondante perché chiama il metodo dopo di lui, ma il throw non sarebbe più intercettato
        // quindi bisogna utilizzare il metodo con 1 parametro
        public bool Delete(out string errorMessage)
        {
            // Failures and exceptions from deleteEntity become a false result with the message in
            // errorMessage and LastError; on success LastError is left as it was.
            try
            {
                CMDWSXResponse res = deleteEntity();

                if (res.Result == false)
                {
                    errorMessage = "ERRORE: durante l'eliminazione di una entità di tipo '" + GetType().Name + "' con Id: " + KeyValue + "." + Environment.NewLine +
                                  "Descrizione errore: " + res.ErrorDescription;

                    LastError = errorMessage;

                    return false;
                }
                else
                {
                    errorMessage = string.Empty;

                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "EXCEPTION durante l'eliminazione di una entità di tipo '" + GetType().Name + "' con Id: " + KeyValue + "." + Environment.NewLine +
                "Tipo eccezione: " + ex.GetType().Name + ", messaggio: " + ex.Message;

                LastError = errorMessage;

                return false;
            }
        }
    }

    /// <summary>
    /// Entity whose string key is stored in the "Code" column; the Code property reads and writes
    /// the same KeyValue used by load, Save and Delete.
    /// </summary>
    public abstract class CMDBaseCode : CMDBase<string>
    {
        public const string KeyName = "Code";

        #region Public properties

        public string Code { get { return KeyValue; } set { KeyValue = value; } }

        #endregion

        #region Protected

        protected override string KeyNameP { get { return KeyName; } }

        #endregion

        #region Public methods

        public CMDBaseCode() : base() { }
        public CMDBaseCode(string code) : base(code) { }

        #endregion
    }
}
