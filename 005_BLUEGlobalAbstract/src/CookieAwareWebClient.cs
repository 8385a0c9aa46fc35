/*
 * A WebClient that attaches one CookieContainer to every HTTP request, so cookies a server sets
 * are sent back on later requests from the same instance.
 */
using System;
using System.Net;

namespace BLUE.Global.Abstract
{
    /// <summary>
    /// WebClient that keeps cookies between requests
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();

        /// <summary>
        /// Requests that are not HTTP, such as file or FTP, get no cookie container.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).CookieContainer = this.CookieContainer;
            }
            return request;
        }
    }
}
