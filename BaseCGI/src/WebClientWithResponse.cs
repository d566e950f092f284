/*
 * Extends WebClient so that each HTTP response body is also kept as a byte array, and each request
 * gets a configurable timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BaseCGI
{
    public class WebClientWithResponse : WebClient
    {
        public byte[] Response { get; private set; }
        /// <summary>
        /// Timeout in milliseconds, applied to every request in GetWebRequest. The default of
        /// 120000 is two minutes.
        /// </summary>
        public int Timeout { get; set; } = 120000;

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var response = base.GetWebResponse(request);
            var webResponse = response as HttpWebResponse;
            // The body is read fully into Response here. A response that is not HTTP leaves
            // Response holding its previous value.
            if (webResponse != null)
            {
                using (var responseStream = webResponse.GetResponseStream())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        responseStream.CopyTo(memoryStream);
                        Response = memoryStream.ToArray();
                    }
                }
            }
            return response;
        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = Timeout; // milliseconds
            return w;
        }
    }
}
