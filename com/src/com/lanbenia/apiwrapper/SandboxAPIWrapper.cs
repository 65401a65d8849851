using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the sandbox calls. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class SandboxAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Creates a sandbox under an application.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string CreateSandbox(string app_id, string sandbox_name)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (sandbox_name != null)
            {
                queryVariables.Add("sandbox_name", HttpUtility.UrlEncode(sandbox_name));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(CREATE_SANDBOX_URI);
        }

        /// <summary>
        /// Promotes the build of a sandbox to be the application's policy build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string PromoteSandbox(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(PROMOTE_SANDBOX_URI);
        }

        /// <summary>
        /// Retrieves the sandboxes of an application.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetSandboxList(string app_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_SANDBOX_LIST_URI);
        }

        /// <summary>
        /// Sets a custom field of a sandbox.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateSandbox(string sandbox_id, string custom_field_name, string custom_field_value)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            if (custom_field_name != null)
            {
                queryVariables.Add("custom_field_name", HttpUtility.UrlEncode(custom_field_name));
            }
            if (custom_field_value != null)
            {
                queryVariables.Add("custom_field_value", HttpUtility.UrlEncode(custom_field_value));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(UPDATE_SANDBOX_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the createsandbox API call.
        /// </summary>
        public const string CREATE_SANDBOX_URI = "api/createsandbox.do";

        /// <summary>
        /// URI for the promotesandbox API call.
        /// </summary>
        public const string PROMOTE_SANDBOX_URI = "api/promotesandbox.do";

        /// <summary>
        /// URI for the getsandboxlist API call.
        /// </summary>
        public const string GET_SANDBOX_LIST_URI = "api/getsandboxlist.do";

        /// <summary>
        /// URI for the updatesandbox API call.
        /// </summary>
        public const string UPDATE_SANDBOX_URI = "api/updatesandbox.do";
        #endregion
    }
}
