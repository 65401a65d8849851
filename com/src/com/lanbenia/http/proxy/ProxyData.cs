/*
 * Holds proxy settings in one of two forms: a ready-made IWebProxy, or a host and port for
 * building one. Either form can also carry a user name and password.
 */
using System.Net;

namespace com.lanbenia.http.proxy
{

    public sealed class ProxyData {
        public readonly IWebProxy proxy;
        public readonly string host;
        public readonly int port;
        public readonly string username;
        public readonly char[] password;

        public ProxyData(IWebProxy proxy, string username, char[] password) : this(proxy, null, 0, username, password) { }
        public ProxyData(string host, int port, string username, char[] password) : this(null, host, port, username, password) { }

        /// <summary>
        /// The public constructors pass null or 0 for whichever form was not used, so host is null
        /// and port is 0 when a ready proxy is given.
        /// </summary>
        private ProxyData(IWebProxy proxy, string host, int port, string username, char[] password) {
            this.proxy = proxy;
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
        }
    }

}
