/*
 * Links an organisation to a table entry by id and name, with a type and a status. It is built
 * either from defaults or from a database row, and has no XML form in this class.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Diagnostics;

namespace BLUE.Global.Abstract
{
    public class ExclusionOrg : ClassBase
    {
        [JsonProperty("_eo1")]
        public int OrgId = -1;
        [JsonProperty("_eo2")]
        public int Type = -1;
        [JsonProperty("_eo3")]
        public int TableId = -1;
        [JsonProperty("_eo4")]
        public string TableName = "";

        public ExclusionOrg()
        {
            Status = StatusType.Active;
        }

        public ExclusionOrg(SqlDataReader iReader)
        {
            try
            {
                Id = Convert.ToInt32(iReader["id"]);
                OrgId = Convert.ToInt32(iReader["org_id"]);
                Type = Convert.ToInt32(iReader["typ"]);
                TableId = Convert.ToInt32(iReader["table_id"]);
                TableName = Convert.ToString(iReader["table_name"]);
                // Status is read as a short and cast to the enum. If any earlier column fails,
                // this and the later assignments are skipped and the error is logged.
                Status = (StatusType)Convert.ToInt16(iReader["status"]);
            }
            catch (Exception iEx)
            {
                Logger.Write("ExclusionOrg.Parse", "BLUE", iEx, EventLogEntryType.Error);
            }
        }
    }
}
