/*
 * Keeps one article of the Item table and moves it through the CMDWSXService singleton. Load(id)
 * hands the service's Get call to the inherited load helper, and Load(DataRow) copies Code,
 * Description and State out of a row. saveEntity sends Id and those three fields keyed by column
 * name, deleteEntity removes by Id, and ResetData clears the same three fields after the base's
 * own reset.
 */
using System.Collections.Generic;
using System.Data;
using OBDAVIO.Data.Model;
using OBDAVIO.Data.Utils;
using OBDAVIO.Data.WS;
using OBDAVIO.Data.WS.Helpers;

namespace OBDAVIO.Desk.Data
{
    /// <summary>
    /// Articolo, letto e salvato tramite il web service nella tabella Item.
    /// </summary>
    public class Item : CMDBaseId
    {
        #region Public properties

        public string Code { get; set; }
        public string Description { get; set; }
        public string State { get; set; }

        #endregion

        #region Public methods

        public bool Load(int id)
        {
            return load(() => CMDWSXService.Instance.Get("Item", id));
        }

        public override void Load(DataRow dr)
        {
            base.Load(dr);
            // DataSetConverterUtils.ToString turns DBNull into null, as the tests show, so an
            // empty column reads as null, the same value ResetData sets.
            Code = DataSetConverterUtils.ToString(dr["Code"]);
            Description = DataSetConverterUtils.ToString(dr["Description"]);
            State = DataSetConverterUtils.ToString(dr["State"]);
        }

        #endregion

        #region Protected

        protected override void ResetData()
        {
            base.ResetData();
            Code = null;
            Description = null;
            State = null;
        }

        protected override CMDWSXResponse saveEntity()
        {
            return CMDWSXService.Instance.Save("Item", new Dictionary<string, object>
            {
                { "Id", Id }, { "Code", Code }, { "Description", Description }, { "State", State }
            });
        }

        protected override CMDWSXResponse deleteEntity()
        {
            return CMDWSXService.Instance.Delete("Item", Id);
        }

        #endregion
    }
}
