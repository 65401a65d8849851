/*
 * Immutable carrier for a request's host name, URI, URL parameters and HTTP method, all set once
 * through the constructor and exposed through read-only properties.
 */
using System;

namespace com.lanbenia.http.events
{
    public sealed class PreMakeRequestEventArgs
    {
        private readonly String hostName;
        private readonly String uriString;
        private readonly String urlParams;
        private readonly String httpMethod;

        public string HostName
        {
            get { return hostName; }
        }

        public string UriString
        {
            get { return uriString; }
        }

        public string UrlParams
        {
            get { return urlParams; }
        }

        public string HttpMethod
        {
            get { return httpMethod; }
        }


        /// <summary>
        /// The values are stored exactly as given, without validation, so any of them may be null.
        /// </summary>
        public PreMakeRequestEventArgs(string hostName, string uriString, string urlParams, string httpMethod)
        {
            this.hostName = hostName;
            this.uriString = uriString;
            this.urlParams = urlParams;
            this.httpMethod = httpMethod;
        }
    }
}
