using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// The DAO method on whose behalf a web API request is made: the server runs the method of
    /// the same class and name.
    /// </summary>
    public class MethodCaller
    {
        public string ClassName;
        public string MethodName;

        public MethodCaller(string iClassName, string iMethodName)
        {
            ClassName = iClassName;
            MethodName = iMethodName;
        }
    }

    /// <summary>
    /// The network terminal's client for the application server's web API, at the address and
    /// port that AppSettings names: http://ServerIP:ServerPort/Api/{controller}/{class}/{method}.
    /// Arguments travel as JSON, in the body of a POST or as the "args" query value of a GET, and
    /// the reply is the JSON text of the result. The session token goes along as a bearer token.
    /// </summary>
    public static class GenericWebApi
    {
        /// <summary>
        /// The method that called this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodCaller GetCaller()
        {
            return GetCaller(new StackFrame(1).GetMethod());
        }

        public static MethodCaller GetCaller(MethodBase iMethod)
        {
            return new MethodCaller(OwnerName(iMethod.DeclaringType), iMethod.Name);
        }

        /// <summary>
        /// The named method of the class that called this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodCaller GetCaller(string iMethodName)
        {
            return new MethodCaller(OwnerName(new StackFrame(1).GetMethod().DeclaringType), iMethodName);
        }

        /// <summary>
        /// The class as written, not the compiler's class of a lambda or iterator inside it.
        /// </summary>
        private static string OwnerName(Type iType)
        {
            while (iType.Name.StartsWith("<") && iType.DeclaringType != null)
            {
                iType = iType.DeclaringType;
            }
            return iType.Name;
        }

        /// <summary>
        /// Sends the request and waits for the reply text. On failure oErr holds the error and
        /// null comes back. A non-empty iEncryptString is added to the address as a last segment.
        /// </summary>
        public static string SendWebApiRequest(string iController, MethodCaller iCaller, string iJson, MethodType iMethodType, out Exception oErr, string iEncryptString = null)
        {
            oErr = null;
            try
            {
                using (WebClient client = NewClient())
                {
                    string url = ApiUrl(iController, iCaller.ClassName + "/" + iCaller.MethodName, iEncryptString);
                    if (IsGet(iMethodType))
                    {
                        return client.DownloadString(url + "?args=" + Uri.EscapeDataString(iJson ?? string.Empty));
                    }
                    return client.UploadString(url, HttpMethod(iMethodType), iJson ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                oErr = ex;
                return null;
            }
        }

        /// <summary>
        /// With a completion handler the request runs in the background and the handler gets the
        /// reply bytes; null comes back at once. Without one this waits like the overload above.
        /// </summary>
        public static string SendWebApiRequest(DownloadDataCompletedEventHandler iOnComplete, string iController, MethodCaller iCaller, string iJson, MethodType iMethodType, ref Exception ioErr)
        {
            if (iOnComplete == null)
            {
                return SendWebApiRequest(iController, iCaller, iJson, iMethodType, out ioErr);
            }
            ioErr = null;
            try
            {
                WebClient client = NewClient();
                client.DownloadDataCompleted += iOnComplete;
                client.DownloadDataCompleted += (sender, e) => client.Dispose();
                client.DownloadDataAsync(new Uri(ApiUrl(iController, iCaller.ClassName + "/" + iCaller.MethodName, null) + "?args=" + Uri.EscapeDataString(iJson ?? string.Empty)));
            }
            catch (Exception ex)
            {
                ioErr = ex;
            }
            return null;
        }

        /// <summary>
        /// Downloads a resource in the background; the handlers get the ResourceRequest as the
        /// user state.
        /// </summary>
        public static void SendWebApiRequest(DownloadDataCompletedEventHandler iOnComplete, DownloadProgressChangedEventHandler iOnProgress, ResourceRequest iResourceRequest, string iController, string iAction, MethodType iMethodType, out Exception oErr, string iEncryptString)
        {
            oErr = null;
            try
            {
                WebClient client = NewClient();
                client.DownloadDataCompleted += iOnComplete;
                client.DownloadProgressChanged += iOnProgress;
                client.DownloadDataCompleted += (sender, e) => client.Dispose();
                client.DownloadDataAsync(new Uri(ApiUrl(iController, iAction, iEncryptString)), iResourceRequest);
            }
            catch (Exception ex)
            {
                oErr = ex;
            }
        }

        /// <summary>
        /// Uploads a resource's bytes in the background; the handler gets the ResourceRequest as
        /// the user state.
        /// </summary>
        public static void SendWebApiRequest(UploadDataCompletedEventHandler iOnComplete, ResourceRequest iResourceRequest, string iController, string iAction, MethodType iMethodType, byte[] iData, out Exception oErr, string iEncryptString)
        {
            oErr = null;
            try
            {
                WebClient client = NewClient();
                client.UploadDataCompleted += iOnComplete;
                client.UploadDataCompleted += (sender, e) => client.Dispose();
                client.UploadDataAsync(new Uri(ApiUrl(iController, iAction, iEncryptString)), HttpMethod(iMethodType), iData, iResourceRequest);
            }
            catch (Exception ex)
            {
                oErr = ex;
            }
        }

        private static string ApiUrl(string iController, string iAction, string iEncryptString)
        {
            return "http://" + AppSettings.ServerIP + ":" + AppSettings.ServerPort + GenericAbstract.WebApiVersion + "/Api/" + iController + "/" + iAction +
                (string.IsNullOrEmpty(iEncryptString) ? string.Empty : "/" + iEncryptString);
        }

        private static WebClient NewClient()
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            if (!string.IsNullOrEmpty(GenericAbstract.Token))
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + GenericAbstract.Token;
            }
            return client;
        }

        private static bool IsGet(MethodType iMethodType)
        {
            return iMethodType == MethodType.Get || iMethodType == MethodType.Read || iMethodType == MethodType.GetListBySelect;
        }

        private static string HttpMethod(MethodType iMethodType)
        {
            switch (iMethodType)
            {
                case MethodType.Put: return "PUT";
                case MethodType.Delete: return "DELETE";
                default: return "POST";
            }
        }
    }
}
