/*
 * Reads and writes medicinal product records, their strengths and their properties in SQL Server,
 * and maintains the links between properties and treatment items. Most operations come in two
 * forms. A typed overload packs its arguments into an object array, and an object[] overload does
 * the work, so the same positional array can be sent across the web API and unpacked again. In
 * network-client mode the object[] overload serializes the array to JSON, sends it through
 * GenericWebApi and deserializes the reply. Otherwise it unpacks the array, opens its own
 * connection from ConnectionManager, runs a stored procedure or text query, and maps rows through
 * entity constructors that take a data reader. Exceptions raised while a command runs are caught
 * into the out Exception, and the method returns what it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace BLUE.DB.Briefcase
{
    /// <summary>
    /// Static class with no fields. Each method gets its own connection from ConnectionManager and
    /// closes it in a finally block. The two treatment-item link methods are the exception: they
    /// can instead run on a connection and transaction supplied by the caller.
    /// </summary>
    public class MedProductDAO
    {
        //start: MedProducts
        public static BLUE.Abstract.Briefcase.MedProduct MedProductSave(BLUE.Abstract.Briefcase.MedProduct iMedProduct, out Exception iErr)
        { return MedProductSave(new object[] { iMedProduct }, out iErr); }
        /// <summary>
        /// Saves one product through the aProductSave stored procedure and then saves each of its
        /// strengths. iArgs[0] holds the product either as a MedProduct instance or as a JObject
        /// when the array was rebuilt from JSON. The returned product carries the id read back from
        /// the procedure. Its Strengths list is updated in place, with each entry replaced by the
        /// saved strength returned for it.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProduct MedProductSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            // This empty product is what comes back when the remote call fails, the reply is
            // blank, or the argument cannot be converted.
            BLUE.Abstract.Briefcase.MedProduct ret = new BLUE.Abstract.Briefcase.MedProduct();

            // Network client: the database is not touched. The argument array is serialized and
            // sent as a Post request through GenericWebApi, and a non-blank reply with no error is
            // deserialized into the returned product.
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProduct>(jPars);
                }
                return ret;
            }

            try {
                // Json.NET has no target type when it deserializes into object[], so a product
                // that travelled as JSON arrives as a JObject. It is turned back into text with
                // ToString and bound to MedProduct. Any other type that is not a MedProduct throws
                // InvalidCastException, which is caught just below so the empty product returns
                // with iErr set.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProduct>(iArgs[0].ToString());
                } else {
                    ret = (BLUE.Abstract.Briefcase.MedProduct)iArgs[0];
                }
            } catch (Exception e) {
                iErr = e;
                return ret;
            }

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("aProductSave", mConn);
            // The procedure name is resolved by the server, and parameters are matched to it by
            // name, so their order here does not matter.
            mCmd.CommandType = System.Data.CommandType.StoredProcedure;
            mCmd.Parameters.Add("@cat", System.Data.SqlDbType.Int).Value = ret.CatId;
            // Enum values are cast to short and placed in Int parameters, so the database receives
            // the enum's numeric code, not its name.
            mCmd.Parameters.Add("@typ", System.Data.SqlDbType.Int).Value = (short)ret.Type;
            
            // String parameters are added without a size, so the provider sizes each one from the
            // value being sent. Details alone is typed NText.
            mCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = ret.Name;
            mCmd.Parameters.Add("@prodData", System.Data.SqlDbType.NVarChar).Value = ret.ProductData;
            mCmd.Parameters.Add("@imageFile", System.Data.SqlDbType.NVarChar).Value = ret.ImageFilename;
            mCmd.Parameters.Add("@details", System.Data.SqlDbType.NText).Value = ret.Details;
            mCmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)ret.Status;
            mCmd.Parameters.Add("@routes", System.Data.SqlDbType.NVarChar).Value = ret.RoutesDB;

            // @id is InputOutput: the product's current Id is sent in, and whatever value the
            // procedure leaves in it after execution replaces ret.Id.
            SqlParameter prm7 = mCmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            prm7.Direction = System.Data.ParameterDirection.InputOutput;
            prm7.Value = ret.Id;

            try {
                mCmd.ExecuteNonQuery();
                // Convert.ToInt32 reads the boxed output value. A DBNull there throws
                // InvalidCastException, which lands in the catch after the product row has already
                // been written.
                ret.Id = Convert.ToInt32(mCmd.Parameters["@id"].Value);
                
                // Strengths are saved only after the product id has been read back, because each
                // strength's MedProductId is overwritten with it first. This is what links the
                // strengths to the product row. Each MedProdStrengthSave call opens its own
                // connection, and the object it returns, with its own id, replaces the list entry.
                for (int i = 0; i < ret.Strengths.Count; i++) {
                    ret.Strengths[i].MedProductId = ret.Id;
                    ret.Strengths[i] = MedProdStrengthSave(ret.Strengths[i], out iErr);
                }


            } catch (Exception e) {
                iErr = e;
            } finally {
                // Runs whether or not execution failed. The command is disposed first, then the
                // connection is closed and disposed.
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }


        public static BLUE.Abstract.Briefcase.MedProduct MedProductGetById(int iMedProductId, out Exception iErr)
        { return MedProductGetById(new object[] { iMedProductId }, out iErr); }
        /// <summary>
        /// Remote-capable entry point for loading one product by id. On the local path it delegates
        /// to the three-argument overload with strengths included.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProduct MedProductGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            BLUE.Abstract.Briefcase.MedProduct ret = new BLUE.Abstract.Briefcase.MedProduct();

            // Read operations use a Get request. The reply is parsed as a single product, and the
            // empty product stands when the call fails.
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProduct>(jPars);
                }
                return ret;
            }

            // Convert.ToInt32 accepts both a boxed int from a local call and the Int64 that
            // Json.NET produces for a number inside an object[], so the same line serves both
            // paths.
            int idMedProd = Convert.ToInt32(iArgs[0]);
            return MedProductGetById(idMedProd, true, out iErr);
        }
        /// <summary>
        /// Loads one product joined to its category title, which is exposed as cat_name for the
        /// reader constructor, and optionally its strengths. Only standalone or server mode reaches
        /// the database. In network-client mode this overload returns the new, empty product with
        /// iErr null.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProduct MedProductGetById(int iMedProductId, bool iGetStrengths, out Exception iErr)
        {
            iErr = null;
            BLUE.Abstract.Briefcase.MedProduct ret = new BLUE.Abstract.Briefcase.MedProduct();

            if ((!BLUE.Global.Abstract.AppSettings.IsNetwork) || (BLUE.Global.Abstract.AppSettings.IsServer)) {

                SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
                // The inner join means a product whose cat value has no matching iCategory row is
                // not found, and the empty product is returned.
                SqlCommand mCmd = new SqlCommand("SELECT a.*, b.title AS cat_name FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id WHERE a.id = " + iMedProductId.ToString(), mConn);
                mCmd.CommandType = System.Data.CommandType.Text;

                SqlDataReader cReader = null;
                try {
                    cReader = mCmd.ExecuteReader();
                    // Only the first row is read, since id selects at most one product. With no
                    // row, ret stays the empty product.
                    if (cReader.HasRows) {
                        cReader.Read();
                        ret = new BLUE.Abstract.Briefcase.MedProduct(cReader);
                        // Strengths come from a second query on a separate connection, opened
                        // while this reader is still open.
                        if (iGetStrengths) { ret.Strengths = MedProdStrengthGet(ret.Id, out iErr); }
                    }
                } catch (Exception e) {
                    iErr = e;
                } finally {
                    if (cReader != null) {
                        cReader.Close();
                        cReader.Dispose();
                    }
                    if (mCmd != null) { mCmd.Dispose(); }
                    if (mConn != null) {
                        mConn.Close();
                        mConn.Dispose();
                    }
                }
            }

            return ret;
        }


        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductsGetById(List<int> iMedProductIds, out Exception iErr)
        { return MedProductsGetById(new object[] { iMedProductIds }, out iErr); }
        /// <summary>
        /// Loads several products by id in one query, without their strengths. iArgs[0] is a
        /// List&lt;int&gt; on a local call, or a JArray when the array was rebuilt from JSON, and
        /// is converted back to a list here.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductsGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            // Network client: the reply is parsed as a list of products. A failed call returns the
            // empty list.
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            List<int> iMedProductIds;
            if (iArgs[0] is Newtonsoft.Json.Linq.JArray) {
                iMedProductIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Int32>>(iArgs[0].ToString());
            } else {
                iMedProductIds = (List<int>)iArgs[0];
            }
            // Example: ids [3, 7, 9] become 3,7,9 and the query filters a.id in (3,7,9). An empty
            // list gives an empty string, so no query runs and an empty list is returned. A
            // duplicated id still yields its row once, because IN matches each row once.
            string sMedProdIds = (iMedProductIds.Count) > 0 ? string.Join(",", iMedProductIds) : "";

            if (!string.IsNullOrWhiteSpace(sMedProdIds)) {
                SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
                // No ORDER BY is given, so rows come back in whatever order SQL Server produces,
                // not in the order of the id list.
                SqlCommand mCmd = new SqlCommand("SELECT a.*, b.title AS cat_name FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id WHERE a.id in (" + sMedProdIds + ")", mConn);
                mCmd.CommandType = System.Data.CommandType.Text;

                SqlDataReader cReader = null;
                try {
                    cReader = mCmd.ExecuteReader();
                    if (cReader.HasRows) {
                        while (cReader.Read()) {
                            ret.Add(new BLUE.Abstract.Briefcase.MedProduct(cReader));
                        }
                    }
                } catch (Exception e) {
                    iErr = e;
                } finally {
                    if (cReader != null) {
                        cReader.Close();
                        cReader.Dispose();
                    }
                    if (mCmd != null) { mCmd.Dispose(); }
                    if (mConn != null) {
                        mConn.Close();
                        mConn.Dispose();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads only the name column of one product, with no category join, so a product is found
        /// even if its category row is missing. An unknown id returns an empty string with err
        /// null. A NULL name also becomes an empty string, because DBNull.ToString returns one.
        /// </summary>
        public static string MedProductGetName(int iMedProductId, out Exception err)
        {
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("SELECT a.name FROM aProducts a  WHERE a.id = " + iMedProductId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            string ret = "";
            err = null;

            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    cReader.Read();
                    ret = cReader["name"].ToString();
                }
            } catch (Exception e) {
                err = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }


        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductGetByType(BLUE.Abstract.MedProductTypes iMedProductType, out Exception iErr)
        { return MedProductGetByType(new object[] { iMedProductType }, out iErr); }
        /// <summary>
        /// Lists every product of one type, ordered by id, each with its strengths attached.
        /// Strengths cost one extra query and connection per product row.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductGetByType(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            // Network client: the type travels inside the JSON array and the reply is parsed as a
            // product list.
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            // The type arrives either as a boxed enum or as a JSON number. Convert.ToInt16 reads
            // both through IConvertible before the value is cast back to the enum.
            BLUE.Abstract.MedProductTypes iMedProductType = (BLUE.Abstract.MedProductTypes)Convert.ToInt16(iArgs[0]);
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("SELECT a.*, b.title AS cat_name FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id " +
                " WHERE a.typ = " + ((short)iMedProductType).ToString() + " ORDER BY id", mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProduct medProd = new BLUE.Abstract.Briefcase.MedProduct(cReader);
                        // This strengths query runs on a separate connection while the outer
                        // reader is still positioned on the current product row.
                        medProd.Strengths = MedProdStrengthGet(medProd.Id, out iErr);
                        ret.Add(medProd);
                    }
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }


        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductGet(int iCatId, BLUE.Global.Abstract.StatusType iStatus, bool iGetRecursively, out Exception iErr)
        { return MedProductGet(new object[] { iCatId, iStatus, iGetRecursively }, out iErr); }
        /// <summary>
        /// Lists products of one category, optionally including every descendant category, filtered
        /// by status, each with its strengths. iArgs is positional: [0] category id, [1] status,
        /// [2] recursive flag. Both the typed overload and remote callers must keep that order.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            int iCatId = Convert.ToInt32(iArgs[0]);
            BLUE.Global.Abstract.StatusType iStatus = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iArgs[1]);
            // Convert.ToBoolean accepts a boxed bool on a local call and the bool that Json.NET
            // yields on the server side.
            bool iGetRecursively = Convert.ToBoolean(iArgs[2]);

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();

            string s = "";
            // The recursive CTE starts at the given category and repeatedly adds categories whose
            // parent_id is already collected, covering the whole subtree. Example: with category 4
            // as the root, 8 and 9 under 4, and 12 under 8, starting at 4 collects 4, 8, 9 and 12.
            // Only products whose category has status 1 are kept, and a status argument of -1
            // turns the product status filter off.
            if (iGetRecursively) {
                s = "WITH iCats(id, title, status) AS ( " +
                    " SELECT id, title, status FROM iCategory WHERE id = " + iCatId.ToString() + " UNION ALL " +
                    " SELECT nex.id, nex.title, nex.status FROM iCategory AS nex " +
                    " INNER JOIN iCats ON iCats.id = nex.parent_id) " +
                    " SELECT a.*, iCats.title AS cat_name FROM aProducts a " +
                    " INNER JOIN iCats ON iCats.id = a.cat " +
                    " WHERE " +
                    " iCats.status = 1 AND " +
                    " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
            } else {
                // Each -1 = x OR ... pair switches a filter off when x is -1. Example: category -1
                // with status 1 returns every product with status 1 in any category. Category 5
                // with status -1 returns every product of category 5 whatever its status. This
                // branch does not check the category's own status.
                s = "SELECT a.*, b.title AS cat_name FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id " +
                    " WHERE " +
                    " (-1 = " + iCatId.ToString() + " OR a.cat = " + iCatId.ToString() + ") AND " +
                    " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
            }

            // Both query texts expose the category title as cat_name, so the MedProduct reader
            // constructor sees the same columns either way.
            SqlCommand mCmd = new SqlCommand(s, mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProduct medProd = new BLUE.Abstract.Briefcase.MedProduct(cReader);
                        medProd.Strengths = MedProdStrengthGet(medProd.Id, out iErr);
                        ret.Add(medProd);
                    }
                }
            } catch (Exception e) {
                iErr = e;
                // This listing alone also writes the exception to the log through LogDAO as an
                // error entry, in addition to returning it in iErr.
                BLUE.Global.DAO.LogDAO.Write("MedProduct.Get", "BLUE", e, System.Diagnostics.EventLogEntryType.Error, true);
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductsGet(List<int> iCatIds, BLUE.Global.Abstract.StatusType iStatus, bool iGetRecursively, out Exception iErr)
        { return MedProductsGet(new object[] { iCatIds, iStatus, iGetRecursively }, out iErr); }
        /// <summary>
        /// Works like MedProductGet but takes a list of category ids: iArgs[0] is a List&lt;int&gt;
        /// or a JArray, [1] is the status and [2] the recursive flag. An empty list returns an
        /// empty list without querying.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductsGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            List<int> iCatIds;
            if (iArgs[0] is Newtonsoft.Json.Linq.JArray) {
                iCatIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Int32>>(iArgs[0].ToString());
            } else {
                iCatIds = (List<int>)iArgs[0];
            }
            BLUE.Global.Abstract.StatusType iStatus = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iArgs[1]);
            bool iGetRecursively = Convert.ToBoolean(iArgs[2]);
            // Example: [5, 6] becomes 5,6, which is placed inside both IN clauses of whichever
            // query is built below.
            string sCategoryIds = (iCatIds.Count) > 0 ? string.Join(",", iCatIds) : "";

            if (!string.IsNullOrWhiteSpace(sCategoryIds)) {
                SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();

                string s = "";
                if (iGetRecursively) {
                    // The CTE is seeded with every listed category and then walks down each one's
                    // subtree. If one listed category lies inside another's subtree, UNION ALL
                    // collects it twice, and products under it appear once per path. Category
                    // status 1 is required here, as in the single-category query.
                    s = "WITH iCats(id, title, status) AS ( " +
                        " SELECT id, title, status FROM iCategory WHERE id in (" + sCategoryIds + ") UNION ALL " +
                        " SELECT nex.id, nex.title, nex.status FROM iCategory AS nex " +
                        " INNER JOIN iCats ON iCats.id = nex.parent_id) " +
                        " SELECT a.*, iCats.title AS cat_name FROM aProducts a " +
                        " INNER JOIN iCats ON iCats.id = a.cat " +
                        " WHERE " +
                        " iCats.status = 1 AND " +
                        " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
                } else {
                    // -1 IN (list) switches the category filter off whenever -1 appears anywhere
                    // in the list. Example: [5, -1] with status -1 returns all products. [5, 6]
                    // with status 2 returns products of categories 5 or 6 whose status is 2.
                    s = "SELECT a.*, b.title AS cat_name FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id " +
                        " WHERE " +
                        " (-1 IN (" + sCategoryIds + ") OR a.cat in (" + sCategoryIds + ")) AND " +
                        " (-1 = " + ((short)iStatus).ToString() + " OR a.status = " + ((short)iStatus).ToString() + ") ORDER BY a.id ASC";
                }


                SqlCommand mCmd = new SqlCommand(s, mConn);
                mCmd.CommandType = System.Data.CommandType.Text;

                SqlDataReader cReader = null;
                try {
                    cReader = mCmd.ExecuteReader();
                    if (cReader.HasRows) {
                        while (cReader.Read()) {
                            BLUE.Abstract.Briefcase.MedProduct medProd = new BLUE.Abstract.Briefcase.MedProduct(cReader);
                            medProd.Strengths = MedProdStrengthGet(medProd.Id, out iErr);
                            ret.Add(medProd);
                        }
                    }
                } catch (Exception e) {
                    iErr = e;
                } finally {
                    if (cReader != null) {
                        cReader.Close();
                        cReader.Dispose();
                    }
                    if (mCmd != null) { mCmd.Dispose(); }
                    if (mConn != null) {
                        mConn.Close();
                        mConn.Dispose();
                    }
                }
            }

            return ret;
        }

        
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductSearch(string iFilter, BLUE.Abstract.MedProductTypes iMedProductType, int iTotal, out Exception iErr)
        {
            return MedProductSearch(new object[] { iFilter, iMedProductType, iTotal }, out iErr); 
        }
        /// <summary>
        /// Finds at most iTotal products whose name contains the filter text, without strengths.
        /// iArgs: [0] filter text, [1] product type, [2] row limit. Results are ordered by id, so
        /// the limit keeps the lowest ids that match.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> MedProductSearch(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            // Convert.ToString turns a null filter into an empty string. LIKE with percent signs
            // around an empty string matches every non-null name, so a null or empty filter
            // returns the first iTotal products.
            string iFilter = Convert.ToString(iArgs[0]);
            BLUE.Abstract.MedProductTypes iMedProductType = (BLUE.Abstract.MedProductTypes)Convert.ToInt16(iArgs[1]);
            int iTotal = Convert.ToInt32(iArgs[2]);

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            string w = "";
            // DynamicProperty searches a fixed set of three type codes and skips the category
            // status check. Any other type filters on that single type, with -1 meaning any type,
            // and keeps only products in categories with status 1.
            if (iMedProductType == BLUE.Abstract.MedProductTypes.DynamicProperty) {
                // The row limit is placed in TOP as text. Zero returns no rows, and a negative
                // number makes SQL Server reject the query, which ends in iErr.
                w = "SELECT TOP(" + iTotal.ToString() + ") a.*, b.title AS cat_name " +
                " FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id " +
                " WHERE a.name LIKE N'%' + @filter + N'%' " +
                " AND (a.typ IN (11, 12, 13)) ORDER BY id";

            } else {
                w = "SELECT TOP(" + iTotal.ToString() + ") a.*, b.title AS cat_name " +
                " FROM aProducts a INNER JOIN iCategory b ON a.cat = b.id " +
                " WHERE a.name LIKE N'%' + @filter + N'%' " +
                " AND (-1 = " + ((int)iMedProductType).ToString() + " OR a.typ = " + ((int)iMedProductType).ToString() + ") AND b.status = 1 " +
                " ORDER BY id";
            }

            SqlCommand mCmd = new SqlCommand(w, mConn);
            mCmd.CommandType = System.Data.CommandType.Text;
            // Only the filter text is a parameter, and the percent signs are added in SQL. Any %
            // or _ inside the filter therefore still acts as a LIKE wildcard.
            mCmd.Parameters.Add("@filter", System.Data.SqlDbType.NVarChar).Value = iFilter;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProduct medProd = new BLUE.Abstract.Briefcase.MedProduct(cReader);

                        ret.Add(medProd);
                    }
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }


        public static bool MedProductUpdateStatus(int iMedProductId, BLUE.Global.Abstract.StatusType iStatus, out Exception iErr)
        { return MedProductUpdateStatus(new object[] { iMedProductId, iStatus }, out iErr); }
        /// <summary>
        /// Sets one product's status with a direct UPDATE. ret becomes true as soon as the
        /// statement runs without error, even when no row has that id, because the affected-row
        /// count from ExecuteNonQuery is not checked.
        /// </summary>
        public static bool MedProductUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            // Writes use a Post request, and the reply is parsed as a bool. A failed call leaves
            // false.
            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(jPars);
                }
                return ret;
            }

            int iMedProductId = Convert.ToInt32(iArgs[0]);
            BLUE.Global.Abstract.StatusType iStatus = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iArgs[1]);

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();

            SqlCommand mCmd = new SqlCommand("UPDATE aProducts SET status = " + ((short)iStatus).ToString() + " WHERE id = " + iMedProductId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;
            try {
                mCmd.ExecuteNonQuery();
                ret = true;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }
        //end: MedProducts

        //start: MedProdStrengths
        public static BLUE.Abstract.Briefcase.MedProdStrength MedProdStrengthSave(BLUE.Abstract.Briefcase.MedProdStrength iMedProdStrength, out Exception iErr)
        { return MedProdStrengthSave(new object[] { iMedProdStrength }, out iErr); }
        public static BLUE.Abstract.Briefcase.MedProdStrength MedProdStrengthSave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            BLUE.Abstract.Briefcase.MedProdStrength ret = new BLUE.Abstract.Briefcase.MedProdStrength();

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProdStrength>(jPars);
                }
                return ret;
            }

            try {
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProdStrength>(iArgs[0].ToString());
                } else {
                    ret = (BLUE.Abstract.Briefcase.MedProdStrength)iArgs[0];
                }
            } catch (Exception e) {
                iErr = e;
                return ret;
            }

            //create an sql connection object
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            // The strength's name, active ingredients, company, routes and status go to the
            // procedure as separate parameters, with status as its numeric code.
            SqlCommand mCmd = new SqlCommand("aProdStrengthSave", mConn);
            mCmd.CommandType = System.Data.CommandType.StoredProcedure;

            mCmd.Parameters.Add("@prod_id", System.Data.SqlDbType.Int).Value = ret.MedProductId;
            mCmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar).Value = ret.Name;
            
            mCmd.Parameters.Add("@active", System.Data.SqlDbType.NVarChar).Value = ret.ActiveIngredients;
            mCmd.Parameters.Add("@comp", System.Data.SqlDbType.NVarChar).Value = ret.Company;
            mCmd.Parameters.Add("@routes", System.Data.SqlDbType.NVarChar).Value = ret.RoutesDB;
            mCmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)ret.Status;

            // As with products, the current Id goes in and the value the procedure leaves in @id
            // replaces it.
            mCmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            mCmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            mCmd.Parameters["@id"].Value = ret.Id;

            try {
                mCmd.ExecuteNonQuery();
                // A direct cast to int is used here, so a DBNull output throws into the catch
                // below rather than being converted.
                ret.Id = (int)mCmd.Parameters["@id"].Value;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Private helper used by the product loaders. It returns all strengths of one product
        /// ordered by id. The list is empty when there are none, or partly filled if reading fails
        /// part way, with the exception in err.
        /// </summary>
        private static List<BLUE.Abstract.Briefcase.MedProdStrength> MedProdStrengthGet(int iMedProductId, out Exception err)
        {
            err = null;
            List<BLUE.Abstract.Briefcase.MedProdStrength> ret = new List<BLUE.Abstract.Briefcase.MedProdStrength>();

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("SELECT * FROM aProdStrengths WHERE prod_id = " + iMedProductId.ToString() + " ORDER BY id ASC", mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProdStrength cRec = new BLUE.Abstract.Briefcase.MedProdStrength(cReader);
                        ret.Add(cRec);
                    }
                }
            } catch (Exception e) {
                err = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Loads a single strength by id. An unknown id returns the empty strength created at the
        /// start, with err null.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProdStrength MedProdStrengthGetById(int iMedProductStrengthId, out Exception err)
        {
            err = null;
            BLUE.Abstract.Briefcase.MedProdStrength ret = new BLUE.Abstract.Briefcase.MedProdStrength();

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("SELECT * FROM aProdStrengths WHERE id = " + iMedProductStrengthId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    cReader.Read();
                    ret = new BLUE.Abstract.Briefcase.MedProdStrength(cReader);
                }
            } catch (Exception e) {
                err = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }
        
        /// <summary>
        /// A negative product id is refused before anything else, returning false with iErr null.
        /// Zero or a positive id goes on to the object[] overload.
        /// </summary>
        public static bool MedProdStrengthDelete(int iMedProdId, int iMedProdStrengthId, out Exception iErr)
        {
            iErr = null;
            if (iMedProdId < 0) { return false; }
            return MedProdStrengthDelete(new object[] { iMedProdId, iMedProdStrengthId }, out iErr);
        }
        /// <summary>
        /// Deletes one strength, taking the product id and the strength id in that order in iArgs.
        /// </summary>
        public static bool MedProdStrengthDelete(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(jPars);
                }
                return ret;
            }

            int iMedProdId = Convert.ToInt32(iArgs[0]);
            int iMedProdStrengthId = Convert.ToInt32(iArgs[1]);

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();

            // The row is deleted only when it has this id and belongs to this product, so a
            // mismatched pair deletes nothing. true is still returned because affected rows are
            // not counted.
            SqlCommand mCmd = new SqlCommand("DELETE FROM aProdStrengths WHERE id = " + iMedProdStrengthId.ToString() +
                " AND prod_id = " + iMedProdId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            try {
                mCmd.ExecuteNonQuery();
                ret = true;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }
        //end: MedProdStrengths

        public static List<BLUE.Abstract.Briefcase.MedProduct> DrugsSearchThru(string iFilter, out Exception iErr)
        { return DrugsSearchThru(new object[] { iFilter }, out iErr); }
        /// <summary>
        /// Searches a separate drugs database, the one at FilePaths.XtraDBFile, and shapes its rows
        /// like product rows so the MedProduct reader constructor can map them. Strengths are not
        /// loaded, and the name filter works as in MedProductSearch.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProduct> DrugsSearchThru(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProduct> ret = new List<BLUE.Abstract.Briefcase.MedProduct>();

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProduct>>(jPars);
                }
                return ret;
            }

            string iFilter = Convert.ToString(iArgs[0]);
            // This is the only connection here opened with an explicit file argument. Every other
            // method uses the default connection from SqlConnect.
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect(BLUE.Global.Abstract.FilePaths.XtraDBFile);

            // Columns are aliased to the product column names. cat is the constant -1 with an
            // empty cat_name, typ is 0, status is 1, aka and note joined by a space become
            // prodData, and link becomes details. With SQL Server's default handling of NULL in
            // string concatenation, a NULL aka or note makes prodData NULL.
            SqlCommand mCmd = new SqlCommand("SELECT id, -1 as cat, '' as cat_name, 0 as typ, name, " +
                " aka + ' ' + note as prodData, '' as imageFile, link as details, 1 as status FROM Drugs " +
                " WHERE (name LIKE '%' + @filter + '%') " +
                " ORDER BY id ASC", mConn);
            mCmd.CommandType = System.Data.CommandType.Text;
            // The pattern here uses non-Unicode literals for the percent signs, but the filter
            // itself is bound as NVarChar.
            mCmd.Parameters.Add("@filter", System.Data.SqlDbType.NVarChar).Value = iFilter;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProduct medProd = new BLUE.Abstract.Briefcase.MedProduct(cReader);
                        ret.Add(medProd);
                    }
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        //start: MedProductProperty
        public static BLUE.Abstract.Briefcase.MedProductProperty MedProductPropertySave(BLUE.Abstract.Briefcase.MedProductProperty iMedProductProperty, out Exception iErr)
        { return MedProductPropertySave(new object[] { iMedProductProperty }, out iErr); }
        /// <summary>
        /// Saves one product property through a stored procedure. It sends file names, type codes,
        /// values, status, owning organization and user, and a visibility flag. Remote routing here
        /// depends on Utils.IsRemoting, not on the network and server settings that the product
        /// methods test.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProductProperty MedProductPropertySave(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            BLUE.Abstract.Briefcase.MedProductProperty ret = new BLUE.Abstract.Briefcase.MedProductProperty();

            if (BLUE.Global.Tools.Utils.IsRemoting) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProductProperty>(jPars);
                }
                return ret;
            }

            try {
                // Same JObject-or-instance handling as the product save. A conversion failure
                // returns the empty property with iErr set.
                if (iArgs[0] is Newtonsoft.Json.Linq.JObject) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProductProperty>(iArgs[0].ToString());
                } else {
                    ret = (BLUE.Abstract.Briefcase.MedProductProperty)iArgs[0];
                }
            } catch (Exception e) {
                iErr = e;
                return ret;
            }

            //create an sql connection object
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("aProductPropertySave_20170921", mConn);
            mCmd.CommandType = System.Data.CommandType.StoredProcedure;

            mCmd.Parameters.Add("@product_id", System.Data.SqlDbType.Int).Value = ret.MedProductId;
            mCmd.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar).Value = ret.FileNames;
            // Enum-typed fields are sent as their int codes. Status alone is cast to short first,
            // as in the other saves.
            mCmd.Parameters.Add("@med_typ", System.Data.SqlDbType.Int).Value = (int)ret.MedProductPropertyType;
            mCmd.Parameters.Add("@view_typ", System.Data.SqlDbType.Int).Value = (int)ret.ViewType;
            mCmd.Parameters.Add("@val", System.Data.SqlDbType.NVarChar).Value = ret.PropertyValue;
            mCmd.Parameters.Add("@v1", System.Data.SqlDbType.NVarChar).Value = ret.Value1;
            mCmd.Parameters.Add("@v2", System.Data.SqlDbType.NVarChar).Value = ret.Value2;
            mCmd.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = (short)ret.Status;
            mCmd.Parameters.Add("@detail_typ", System.Data.SqlDbType.Int).Value = (int)ret.FillingDetailType;
            mCmd.Parameters.Add("@tooth_typ", System.Data.SqlDbType.Int).Value = (int)ret.ToothCategory;
            mCmd.Parameters.Add("@part_typ", System.Data.SqlDbType.Int).Value = (int)ret.BodyPartSide;
            mCmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = ret.OrgId;
            mCmd.Parameters.Add("@user_id", System.Data.SqlDbType.Int).Value = ret.UserId;
            mCmd.Parameters.Add("@vta", System.Data.SqlDbType.Bit).Value = ret.VisibleToAll;
            mCmd.Parameters.Add("@mpp_id", System.Data.SqlDbType.Int);
            // A value of -1 for MedProductPropertyId is sent as SQL NULL. Any other value,
            // including 0, is sent as given.
            if (ret.MedProductPropertyId == -1) {
                mCmd.Parameters["@mpp_id"].Value = DBNull.Value;
            } else {
                mCmd.Parameters["@mpp_id"].Value = ret.MedProductPropertyId;
            }

            // The current Id goes in and the procedure's value comes back into ret.Id. A DBNull
            // output throws into the catch below.
            mCmd.Parameters.Add("@id", System.Data.SqlDbType.Int);
            mCmd.Parameters["@id"].Direction = System.Data.ParameterDirection.InputOutput;
            mCmd.Parameters["@id"].Value = ret.Id;

            try {
                mCmd.ExecuteNonQuery();
                ret.Id = (int)mCmd.Parameters["@id"].Value;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        public static BLUE.Abstract.Briefcase.MedProductProperty MedProductPropertyGetById(int iMedProductPropertyId, out Exception iErr)
        { return MedProductPropertyGetById(new object[] { iMedProductPropertyId }, out iErr); }
        /// <summary>
        /// Loads one property row by id. The remote check uses Utils.IsRemoting, and an unknown id
        /// returns the empty property.
        /// </summary>
        public static BLUE.Abstract.Briefcase.MedProductProperty MedProductPropertyGetById(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            BLUE.Abstract.Briefcase.MedProductProperty ret = new BLUE.Abstract.Briefcase.MedProductProperty();

            if (BLUE.Global.Tools.Utils.IsRemoting) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<BLUE.Abstract.Briefcase.MedProductProperty>(jPars);
                }
                return ret;
            }

            int iMedProductPropertyId = Convert.ToInt32(iArgs[0]);
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("SELECT * FROM aProductProperties WHERE id = " + iMedProductPropertyId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    cReader.Read();
                    ret = new BLUE.Abstract.Briefcase.MedProductProperty(cReader);
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// These overloads fill in what a caller leaves out: -1 for the property id, an empty
        /// property value and FillingDetailTypeUnknown. All of them end in the nine-argument
        /// overload, which packs the values into the positional array.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGet(int iMedProductId, int iOrgId, int iUserId,
            BLUE.Abstract.MedProductPropertyTypes iMedType, BLUE.Abstract.ViewTypes iViewType, BLUE.Global.Abstract.StatusType iStatus, out Exception iErr)
        { return MedProductPropertiesGet(iMedProductId, -1, iOrgId, iUserId, iMedType, iViewType, "", BLUE.Abstract.FillingDetailType.FillingDetailTypeUnknown, iStatus, out iErr); }

        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGet(int iMedProductId, int iMedProductPropertyId, int iOrgId, int iUserId,
            BLUE.Abstract.MedProductPropertyTypes iMedType, BLUE.Abstract.ViewTypes iViewType, BLUE.Global.Abstract.StatusType iStatus, out Exception ioErr)
        { return MedProductPropertiesGet(iMedProductId, iMedProductPropertyId, iOrgId, iUserId, iMedType, iViewType, "", BLUE.Abstract.FillingDetailType.FillingDetailTypeUnknown, iStatus, out ioErr); }

        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGet(int iMedProductId, int iOrgId, int iUserId,
            BLUE.Abstract.MedProductPropertyTypes iMedType, BLUE.Abstract.ViewTypes iViewType, string iPropertyValue, BLUE.Abstract.FillingDetailType iFillingDetailType, BLUE.Global.Abstract.StatusType iStatus, out Exception iErr)
        { return MedProductPropertiesGet(iMedProductId, -1, iOrgId, iUserId, iMedType, iViewType, iPropertyValue, iFillingDetailType, iStatus, out iErr); }

        /// <summary>
        /// The array order, indexes 0 to 8, must match the unpacking in the object[] overload. That
        /// overload reads it the same way for local calls and for arrays rebuilt from JSON.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGet(int iMedProductId, int iMedProductPropertyId, int iOrgId, 
            int iUserId, BLUE.Abstract.MedProductPropertyTypes iMedType, BLUE.Abstract.ViewTypes iViewType, string iPropertyValue, 
               BLUE.Abstract.FillingDetailType iFillingDetailType, BLUE.Global.Abstract.StatusType iStatus, out Exception iErr)
        { return MedProductPropertiesGet(new object[] { iMedProductId, iMedProductPropertyId, iOrgId, iUserId, iMedType, iViewType, iPropertyValue, iFillingDetailType, iStatus }, out iErr); }
        /// <summary>
        /// Runs the property lookup stored procedure with all nine filters. How each filter matches
        /// is decided inside that procedure. Rows are mapped through the MedProductProperty reader
        /// constructor in the order the procedure returns them.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGet(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProductProperty> ret = new List<BLUE.Abstract.Briefcase.MedProductProperty>();

            if (BLUE.Global.Tools.Utils.IsRemoting) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProductProperty>>(jPars);
                }
                return ret;
            }

            int iMedProductId = Convert.ToInt32(iArgs[0]);
            int iMedProductPropertyId = Convert.ToInt32(iArgs[1]);
            int iOrgId = Convert.ToInt32(iArgs[2]);
            int iUserId = Convert.ToInt32(iArgs[3]);
            // Enum arguments pass through Convert.ToInt16 so that both boxed enums and JSON
            // numbers are accepted before being cast back.
            BLUE.Abstract.MedProductPropertyTypes iMedType = (BLUE.Abstract.MedProductPropertyTypes)Convert.ToInt16(iArgs[4]);
            BLUE.Abstract.ViewTypes iViewType = (BLUE.Abstract.ViewTypes)Convert.ToInt16(iArgs[5]);
            string iPropertyValue = Convert.ToString(iArgs[6]);
            BLUE.Abstract.FillingDetailType iFillingDetailType = (BLUE.Abstract.FillingDetailType)Convert.ToInt16(iArgs[7]);
            BLUE.Global.Abstract.StatusType iStatus = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iArgs[8]);


            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("MedProductPropertiesGet_20170921", mConn);
            mCmd.CommandType = System.Data.CommandType.StoredProcedure;


            mCmd.Parameters.Add("@medProduct_Id", System.Data.SqlDbType.Int).Value = iMedProductId;
            mCmd.Parameters.Add("@org_Id", System.Data.SqlDbType.NVarChar).Value = iOrgId; ;
            mCmd.Parameters.Add("@user_Id", System.Data.SqlDbType.Int).Value = iUserId;
            mCmd.Parameters.Add("@med_typ", System.Data.SqlDbType.Int).Value = (int)iMedType;
            mCmd.Parameters.Add("@view_typ", System.Data.SqlDbType.NVarChar).Value = (int)iViewType;
            mCmd.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = (int)iStatus;
            mCmd.Parameters.Add("@propertyValue", System.Data.SqlDbType.NVarChar).Value = iPropertyValue;
            mCmd.Parameters.Add("@detail_typ", System.Data.SqlDbType.Int).Value = (short)iFillingDetailType;
            // @mpp_id is sent exactly as given, so -1 reaches this procedure as -1. The save, by
            // contrast, turns -1 into NULL.
            mCmd.Parameters.Add("@mpp_id", System.Data.SqlDbType.Int).Value = iMedProductPropertyId;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProductProperty medProdProp = new BLUE.Abstract.Briefcase.MedProductProperty(cReader);
                        ret.Add(medProdProp);
                    }
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        public static bool MedProductPropertyUpdateStatus(int iMedProductPropertyId, int iOrgId, int iUserId, BLUE.Global.Abstract.StatusType iNewStatus, out Exception iErr)
        { return MedProductPropertyUpdateStatus(new object[] { iMedProductPropertyId, iOrgId, iUserId, iNewStatus }, out iErr); }
        /// <summary>
        /// Changes a property's status through a stored procedure that also receives the
        /// organization and user ids. Unlike the other property methods, its remote check uses
        /// IsNetwork and IsServer. true means the procedure ran without raising an error.
        /// </summary>
        public static bool MedProductPropertyUpdateStatus(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            if ((BLUE.Global.Abstract.AppSettings.IsNetwork) && (!BLUE.Global.Abstract.AppSettings.IsServer)) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Post, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(jPars);
                }
                return ret;
            }

            int iMedProductPropertyId = Convert.ToInt32(iArgs[0]);
            int iOrgId = Convert.ToInt32(iArgs[1]);
            int iUserId = Convert.ToInt32(iArgs[2]);
            // Positional order is property id, organization id, user id, new status, matching the
            // typed overload.
            BLUE.Global.Abstract.StatusType iNewStatus = (BLUE.Global.Abstract.StatusType)Convert.ToInt16(iArgs[3]);

            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            SqlCommand mCmd = new SqlCommand("MedProductPropertyUpdateStatus", mConn);

            mCmd.CommandType = System.Data.CommandType.StoredProcedure;
            mCmd.Parameters.Add("@medProductProperty_id", System.Data.SqlDbType.Int).Value = iMedProductPropertyId;
            mCmd.Parameters.Add("@org_id", System.Data.SqlDbType.Int).Value = iOrgId;
            mCmd.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = iUserId;
            mCmd.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = (int)iNewStatus;

            try {
                mCmd.ExecuteNonQuery();
                ret = true;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }

            }
            return ret;
        }

        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGetByTreatmentItem(int iTreatmentItemId, out Exception iErr)
        { return MedProductPropertiesGetByTreatmentItem(new object[] { iTreatmentItemId }, out iErr); }
        /// <summary>
        /// Lists the properties linked to one treatment item through the
        /// TreatmentItemProdProperties table, returning the full property rows. Uses
        /// Utils.IsRemoting for remote routing.
        /// </summary>
        public static List<BLUE.Abstract.Briefcase.MedProductProperty> MedProductPropertiesGetByTreatmentItem(object[] iArgs, out Exception iErr)
        {
            iErr = null;
            List<BLUE.Abstract.Briefcase.MedProductProperty> ret = new List<BLUE.Abstract.Briefcase.MedProductProperty>();

            if (BLUE.Global.Tools.Utils.IsRemoting) {
                string jPars = Newtonsoft.Json.JsonConvert.SerializeObject(iArgs);
                jPars = BLUE.Global.DAO.GenericWebApi.SendWebApiRequest("DAO", BLUE.Global.DAO.GenericWebApi.GetCaller(), jPars, BLUE.Global.Abstract.MethodType.Get, out iErr);
                if ((iErr == null) && (!string.IsNullOrWhiteSpace(jPars))) {
                    ret = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BLUE.Abstract.Briefcase.MedProductProperty>>(jPars);
                }
                return ret;
            }

            int iTreatmentItemId = Convert.ToInt32(iArgs[0]);
            SqlConnection mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
            // An inner join: a link whose pp_id has no property row is left out, and a property
            // linked twice to the same item appears twice.
            SqlCommand mCmd = new SqlCommand("SELECT b.* from TreatmentItemProdProperties AS a " +
                " INNER JOIN aProductProperties AS b ON a.pp_id = b.id " +
                " WHERE a.ti_id = " + iTreatmentItemId.ToString(), mConn);
            mCmd.CommandType = System.Data.CommandType.Text;

            SqlDataReader cReader = null;
            try {
                cReader = mCmd.ExecuteReader();
                if (cReader.HasRows) {
                    while (cReader.Read()) {
                        BLUE.Abstract.Briefcase.MedProductProperty medProdProp = new BLUE.Abstract.Briefcase.MedProductProperty(cReader);
                        ret.Add(medProdProp);
                    }
                }
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (cReader != null) {
                    cReader.Close();
                    cReader.Dispose();
                }
                if (mCmd != null) { mCmd.Dispose(); }
                if (mConn != null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Convenience form that passes no connection or transaction, so the insert runs on a
        /// connection opened and closed inside the call.
        /// </summary>
        public static bool MedProductPropertiesAddToTreatmentItem(int iTreatmentItemId, int iMedProductPropertyId, out Exception ioErr)
        { return MedProductPropertiesAddToTreatmentItem(iTreatmentItemId, iMedProductPropertyId, null, null, out ioErr); }
        /// <summary>
        /// Inserts one treatment-item and property link. With iConn set, the command joins iTrx on
        /// that connection and leaves it open, so the caller owns the commit or rollback. With
        /// iConn null, a connection is opened here and closed afterwards. Adding the same pair
        /// twice inserts two rows unless the table prevents it.
        /// </summary>
        public static bool MedProductPropertiesAddToTreatmentItem(int iTreatmentItemId, int iMedProductPropertyId, 
            SqlConnection iConn, SqlTransaction iTrx, out Exception iErr)
        {
            iErr = null;
            bool ret = false;

            SqlConnection mConn = null;
            SqlCommand mCmd = null;

            string cmdText = "INSERT INTO TreatmentItemProdProperties (ti_id, pp_id) VALUES (" + iTreatmentItemId.ToString() + "," + iMedProductPropertyId.ToString() + ")";

            if (iConn == null) {
                mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
                mCmd = new SqlCommand(cmdText, mConn);
            } else {
                mConn = iConn;
                // A command on a connection with an active transaction must be given that
                // transaction, or SqlClient refuses to run it.
                mCmd = new SqlCommand(cmdText, mConn, iTrx);
            }

            mCmd.CommandType = System.Data.CommandType.Text;
            try {
                mCmd.ExecuteNonQuery();
                ret = true;
            } catch (Exception e) {
                iErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                // Only a connection created here is closed. A caller's connection has to stay open
                // for the rest of its transaction.
                if (iConn == null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// Convenience form with no connection or transaction, so the delete runs on its own
        /// connection.
        /// </summary>
        public static bool MedProductPropertiesRemoveFromTreatmentItem(int iTreatmentItemId, int iMedProductPropertyId, out Exception ioErr)
        { return MedProductPropertiesRemoveFromTreatmentItem(iTreatmentItemId, iMedProductPropertyId, null, null, out ioErr); }
        /// <summary>
        /// Deletes the links of one treatment item. iMedProductPropertyId -1 removes every link of
        /// that item, and any other value removes only that pair. Example: item 20 with property -1
        /// deletes all rows with ti_id 20, while item 20 with property 7 deletes only the pair (20,
        /// 7). Connection ownership follows the same rule as the insert.
        /// </summary>
        public static bool MedProductPropertiesRemoveFromTreatmentItem(int iTreatmentItemId, int iMedProductPropertyId, 
            SqlConnection iConn, SqlTransaction iTrx, out Exception ioErr)
        {
            ioErr = null;
            bool ret = false;

            SqlConnection mConn = null;
            SqlCommand mCmd = null;

            // filter by properties
            string cmdText = "DELETE FROM TreatmentItemProdProperties WHERE ti_id = " + iTreatmentItemId.ToString() +
                " AND (-1 = " + iMedProductPropertyId.ToString() + " OR pp_id = " + iMedProductPropertyId.ToString() + ")";

            if (iConn == null) {
                mConn = BLUE.Global.DAO.ConnectionManager.SqlConnect();
                mCmd = new SqlCommand(cmdText, mConn);
            } else {
                mConn = iConn;
                mCmd = new SqlCommand(cmdText, mConn, iTrx);
            }

            mCmd.CommandType = System.Data.CommandType.Text;
            try {
                // Succeeds and returns true even when no link matched, since the number of deleted
                // rows is not checked.
                mCmd.ExecuteNonQuery();
                ret = true;
            } catch (Exception e) {
                ioErr = e;
            } finally {
                if (mCmd != null) { mCmd.Dispose(); }
                // A caller-supplied connection is left open for its transaction, as in the insert.
                if (iConn == null) {
                    mConn.Close();
                    mConn.Dispose();
                }
            }

            return ret;
        }
        //end: MedProductProperty

    }
}
