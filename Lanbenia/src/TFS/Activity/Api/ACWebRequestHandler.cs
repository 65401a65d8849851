using System;
using com.lanbenia.http;

namespace Lanbenia.TFS.Activity.Api {
    /// <summary>
    /// Custom web request handler to set user agent to connect to Lanbenia API.
    /// </summary>
    sealed internal class ACWebRequestHandler : WebRequestHandlerImpl {
        //Sets the user agent string that will accompany every HTTP request sent
        //to the API.
        private const string USER_AGENT = "BririVik";

        /// <summary>
        /// Override standard getter to return non default user agent Lanbenia can take advantage of.
        /// </summary>
        /// <returns>User Agent String</returns>
        public override string GetDefaultUserAgentHeaderValue() {            
                // Every request sent through this handler carries this fixed user-agent value
                // instead of the base default.
                return USER_AGENT;
         
        }
    }
}
