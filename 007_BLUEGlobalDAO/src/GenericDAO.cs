/*
 * Static helpers that either forward a call to the server or, when this process is the server or
 * not networked, do the work locally. Each method checks AppSettings.IsNetwork and IsServer. Most
 * client calls serialize their arguments to JSON and go through GenericWebApi.SendWebApiRequest to
 * "DAO", using a caller name built from the method's own name, then deserialize the reply.
 * ServerVersionGet uses the VSocketRef socket channel instead. Errors come back through an out or
 * ref Exception rather than being thrown. The object[] overloads carry positional arguments, and
 * the local branch reads them by index.
 */
using System;
using System.IO;
using BLUE.Global.Abstract;

using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Sockets;
using static BLUE.Global.DAO.VSocket;

namespace BLUE.Global.DAO
{
    public class GenericDAO
    {
        #region Static

        /// <summary>
        /// Returns the server clock as a DateTime built from the ticks of ServerTimeGet, or
        /// DateTime.MaxValue when that call reports an error.
        /// </summary>
        public static DateTime ServerTimeAsDateTime(out Exception oiErr)
        {
            DateTime ret = DateTime.MaxValue;
            long myBinary = ServerTimeGet(out oiErr);
            if (oiErr == null)
            {
                ret = new DateTime(myBinary);
            }
            return ret;
        }

        public static long ServerTimeGet(out Exception iErr)
        {
            iErr = null;
            // Local ticks are the starting value. If the request fails or returns blank text, the
            // caller still gets the client's own clock, together with the error or with no error
            // when the reply was only empty.
            long ret = DateTime.Now.Ticks; ;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // Pass Parameters to Server.
                string resultString = JsonConvert.SerializeObject(DateTime.Now);

                // The serialized DateTime.Now is sent as the payload, and the reply is read as a
                // JSON number of ticks.
                resultString = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(nameof(ServerTimeGet)), resultString,
                    MethodType.Get, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(resultString))
                {
                    ret = JsonConvert.DeserializeObject<long>(resultString);
                }

            }
            else
            {
                ret = DateTime.Now.Ticks;
            }

            return ret;
        }

        /// <summary>
        /// Works like ServerTimeAsDateTime but over ServerTimeAsClient. An empty reply with no
        /// error yields ticks 0, which becomes new DateTime(0), 1 January 0001, rather than
        /// MaxValue.
        /// </summary>
        public static DateTime ServerTimeAsClientDateTime(out Exception oiErr)
        {
            DateTime ret = DateTime.MaxValue;
            long myBinary = ServerTimeAsClient(out oiErr);
            if (oiErr == null)
            {
                ret = new DateTime(myBinary);
            }
            return ret;
        }

        public static long ServerTimeAsClient(out Exception oiErr)
        {
            oiErr = null;
            // Unlike ServerTimeGet this starts at 0, so a blank reply is not mistaken for a real
            // time.
            long ret = 0;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // Pass Parameters to Server.
                string resultString = JsonConvert.SerializeObject(DateTime.Now);

                resultString = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(nameof(ServerTimeAsClient)), resultString,
                    MethodType.Get, out oiErr);

                if (oiErr == null && !string.IsNullOrWhiteSpace(resultString))
                {
                    ret = JsonConvert.DeserializeObject<long>(resultString);

                }
            }
            else
            {
                ret = DateTime.Now.Ticks;
            }

            return ret;
        }


        /// <summary>
        /// Treats any error from the time request as unreachable. When this is not a networked
        /// client, no request is made and the result is true.
        /// </summary>
        public static bool CanPingServer()
        {
            Exception err = null;
            ServerTimeGet(out err);
            return err == null;
        }

        /// <summary>
        /// Asks for the version over the socket channel rather than the web API. The result is null
        /// on a socket or general error, and null whenever this process is the server or not
        /// networked.
        /// </summary>
        public static AppVersion ServerVersionGet(out Exception oiErr)
        {
            oiErr = null;
            AppVersion ret = null;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                SocketException sockErr = null;
                string qry = "<r C='srvr.vg' o=''/>";
                // SocketSend reports transport failures in sockErr, separately from other errors.
                // Both must be null before the reply is parsed into an AppVersion.
                string qryret = VSocketRef.SocketSend(qry, out oiErr, out sockErr);
                if (sockErr == null && oiErr == null)
                {
                    ret = new AppVersion(qryret);
                }
            }
            else
            {
                ret = null;
            }

            return ret;
        }


        public static UpdateInfo RequiresUpdate(UpdateInfo iUpdateInfo, out Exception iErr, 
                    DownloadDataCompletedEventHandler iOnComplete = null)
        {
            // Wraps the single UpdateInfo in an array so both the client post and the local check
            // read it at index 0.
            return RequiresUpdate(new object[] { iUpdateInfo }, out iErr, iOnComplete);
        }


        public static UpdateInfo RequiresUpdate(object[] iArgs, out Exception iErr, 
                    DownloadDataCompletedEventHandler iOnComplete = null)
        {
            UpdateInfo ret = null;
            iErr = null;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // Pass Parameters to Server.
                string resultString = JsonConvert.SerializeObject(iArgs);

                // Unlike the other web calls, this one hands iOnComplete to SendWebApiRequest and
                // passes iErr by ref.
                resultString = GenericWebApi.SendWebApiRequest(iOnComplete, "DAO",
                    GenericWebApi.GetCaller(nameof(RequiresUpdate)), resultString,
                    MethodType.Post, ref iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(resultString))
                {
                    ret = JsonConvert.DeserializeObject<UpdateInfo>(resultString);

                }
            }
            else
            {
                string path = "";
                // When the array arrived through JSON, Newtonsoft leaves element 0 as a JObject,
                // so it is re-read as UpdateInfo. A local caller's array holds the UpdateInfo
                // itself.
                if (iArgs[0] is JObject)
                {
                    ret = JsonConvert.DeserializeObject<UpdateInfo>(iArgs[0].ToString());
                }
                else
                {
                    ret = (UpdateInfo)iArgs[0];
                }
                
                try
                {
                    // Inforced is cleared first, so only the file's third line or the
                    // major-version rule below can set it.
                    ret.Inforced = false;
                    string dir = FileDAO.GetResourceDir(ResourceType.Upgrade, ret.OrgId, ret.OffId);
                    if (FilePaths.ConfirmDirectory(dir))
                    {
                        // Byte 0 is UpdateInfo
                        path = dir + "UpdateInfo_" + ((int)ret.NetType).ToString() + ".xml";
                        
                        if (File.Exists(path))
                        {
                            try
                            {
                                //'1. Version (X.XX.XX.XX)
                                //'2. upgrade file name
                                //'3. Inforced
                                string[] lines = System.IO.File.ReadAllLines(path);
                                // Lines are optional from the end. One line sets only NewVersion,
                                // two add UpdateFile, and three add Inforced, which is true only
                                // for the exact text "1". A read or parse failure is swallowed and
                                // keeps whatever was set so far.
                                if (lines.Length > 0)
                                {
                                    ret.NewVersion = new AppVersion(lines[0]);
                                    if (lines.Length > 1)
                                    {
                                        ret.UpdateFile = lines[1];
                                    }
                                    if (lines.Length > 2)
                                    {
                                        ret.Inforced = lines[2] == "1";
                                    }
                                }
                            }
                            catch { }
                            // UpdateFile is looked up in the same upgrade directory.
                            ret.UpdateFileAvailable = File.Exists(dir + ret.UpdateFile);
                        }
                        else // It was deleted most likely because the file was already downloaded
                        {
                            // With no info file the new version equals the current one, so the
                            // comparison below is false and no update is flagged.
                            ret.NewVersion = ret.CurrentVersion; 
                            ret.NeedsUpdate = false;
                        }
                        if (AppVersion.IsALessThanB(ret.CurrentVersion, ret.NewVersion))
                        {
                            // A newer major version forces the update even if the file's third
                            // line did not.
                            ret.Inforced = ret.Inforced || AppVersion.IsAMajorGreaterThanB(ret.NewVersion, ret.CurrentVersion);
                            ret.NeedsUpdate = true;

                            // Check if not winXP then needs update but no need to Download.
                            if (ret.NewVersion.PartC > 04)
                            {
                                // For new versions whose third part exceeds 4, the terminal record
                                // is loaded. If its Value4 text contains "Windows XP", both
                                // NeedsUpdate and Inforced are cleared. A lookup error lands in
                                // iErr.
                                Terminal _term = TerminalDAO.GetTerminalById(ret.TermId, out iErr);
                                if (_term.Value4.Contains("Windows XP"))
                                {
                                    ret.NeedsUpdate = false;
                                    ret.Inforced = false;
                                }
                            }
                        }
                    }
                    if (ret == null)
                    {
                        ret = new UpdateInfo();
                    }

                }
                catch (Exception ex)
                {
                    // Any failure in the local check, including directory or terminal lookup, is
                    // returned in iErr together with ret as built so far.
                    iErr = ex;
                }
            }
            return ret;
        }


        public static bool SendLogFile(int iOrgId, int iOffId, int iTerId, int iCustomerId, string iLogString,
            out Exception iErr)
        {
            // The array order sets the indexes the local branch reads: org, office, terminal,
            // customer, then log text.
            return SendLogFile(new object[] { iOrgId, iOffId, iTerId, iCustomerId, iLogString }, out iErr);
        }

        public static bool SendLogFile(object[] iArgs, out Exception iErr)
        {
            bool ret = false;
            iErr = null;
            if (AppSettings.IsNetwork && AppSettings.IsServer == false)
            {
                // Pass Parameters to Server.
                string resultString = JsonConvert.SerializeObject(iArgs);

                resultString = GenericWebApi.SendWebApiRequest("DAO",
                    GenericWebApi.GetCaller(nameof(SendLogFile)), resultString,
                    MethodType.Post, out iErr);

                if (iErr == null && !string.IsNullOrWhiteSpace(resultString))
                {
                    ret = JsonConvert.DeserializeObject<bool>(resultString);

                }
            }
            else
            {
                // Convert is used because after a JSON round trip Newtonsoft yields integers as
                // Int64 rather than boxed ints.
                int OrgId = Convert.ToInt32(iArgs[0]);
                int OffId = Convert.ToInt32(iArgs[1]);
                int TerId = Convert.ToInt32(iArgs[2]);
                int CustomerId = Convert.ToInt32(iArgs[3]);
                string Log = Convert.ToString(iArgs[4]);
                try
                {
                    // Blank log text returns false with no error and writes nothing.
                    if (!string.IsNullOrWhiteSpace(Log))
                    {
                        // Logs go into a per-day MM-dd-yy folder under LogDir. For example,
                        // customer 5, org 1, office 2 and terminal 3 produce
                        // XLog_5_1_2_3_Log_<ticks>.xml, and the tick suffix keeps files from the
                        // same sender apart.
                        string dir = FilePaths.LogDir + DateTime.Now.ToString("MM-dd-yy") + "\\"; ;
                        string ts = "XLog_" + CustomerId.ToString() + "_" + OrgId.ToString() + "_" + OffId.ToString() + "_" + TerId.ToString() + "_Log_" + DateTime.Now.Ticks.ToString() + ".xml";
                        FilePaths.ConfirmDirectory(dir);
                        File.WriteAllText(dir + ts, Log);
                        ret = true;
                    }
                }
                catch (Exception ex)
                {
                    iErr = ex;
                }
            }

            return ret;
        }




        #endregion
    }
}
