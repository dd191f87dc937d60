/*
 * Extends WebClient so that every request it creates carries one timeout and connection limit, and
 * strings go in and out as UTF-8.
 */
using System;
using System.Net;

namespace SymeLio.Utils
{
    /// <summary>A WebClient whose requests time out after the given milliseconds.</summary>
    public class TimeoutWebClient : WebClient
    {
        private readonly int timeout;
        private readonly int connectionLimit;

        public TimeoutWebClient(int timeout, int connectionLimit)
        {
            this.timeout = timeout;
            this.connectionLimit = connectionLimit;
            Encoding = System.Text.Encoding.UTF8;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Timeout bounds getting the response; ReadWriteTimeout also bounds stream reads and
            // writes. The connection limit is set on the host's shared ServicePoint.
            request.Timeout = timeout;
            if (request is HttpWebRequest http)
            {
                http.ReadWriteTimeout = timeout;
                http.ServicePoint.ConnectionLimit = connectionLimit;
            }
            return request;
        }
    }
}
