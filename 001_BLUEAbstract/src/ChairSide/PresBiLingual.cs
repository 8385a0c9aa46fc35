/*
 * Holds a presentation with a second title and a list of media items, filled from a database row.
 * The media item list starts empty, and parse does not fill it. Fields start at -1 or empty
 * strings, so a failed parse leaves recognisable defaults.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BLUE.Abstract.Generic;
using BLUE.Global.DAO;
using Newtonsoft.Json;

namespace BLUE.Abstract.ChairSide
{
	public sealed class PresBiLingual
	{
		[JsonProperty("_pb1")]
		public int id = -1;
        [JsonProperty("_pb2")]
        public int categoryId = -1;
        [JsonProperty("_pb3")]
        public string title = "";
        [JsonProperty("_pb4")]
        public string title_n = "";
		[JsonProperty("_pb5")]
		public string description = "";
        [JsonProperty("_pb6")]
        public string index = "";
        [JsonProperty("_pb7")]
        public List<MediaItemBi> mediaItems = new List<MediaItemBi>();
        public PresBiLingual () { }
       public PresBiLingual(SqlDataReader iReader){
            this.parse(iReader);
        }

        /// <summary>
        /// Columns are read one at a time. An exception stops at the failing column and is logged,
        /// and the remaining fields keep their prior values. The hashIndex column fills the index
        /// field.
        /// </summary>
        public void parse(SqlDataReader iReader){
            try{
                id = Convert.ToInt32(iReader["id"]);
                title = iReader["title"].ToString();
                title_n = iReader["title_n"].ToString();
                description = iReader["description"].ToString();
                index = iReader["hashIndex"].ToString();
				categoryId = Convert.ToInt32(iReader["pCategory_id"]);
            }catch(Exception ex){
                LogDAO.Write("PresBiLingual.Parse" ,"BLUE", ex); 
            }
        }

        ~PresBiLingual()
        {
            title = null;
            title_n = null;
            description = null;
            index = null;
            this.mediaItems.Clear();
            this.mediaItems = null;
        }
	}
}
