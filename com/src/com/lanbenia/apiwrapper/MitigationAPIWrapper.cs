using System.Collections.Specialized;
using System.Xml.XPath;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the mitigation calls. Each call replaces the client's query string, so parameters
    /// never carry over from one call to the next.
    /// </summary>
    public sealed class MitigationAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Retrieves mitigations for the specified flaw IDs and build (optional) for a specified application.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetMitigationInfo(string build_id, string flaw_id_list)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            // Values are URL-encoded here before they go into the query collection.
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (flaw_id_list != null)
            {
                queryVariables.Add("flaw_id_list", HttpUtility.UrlEncode(flaw_id_list));
            }
            webClient.QueryString = queryVariables;

            // The URI constants are relative, and the constructor has set the client's base
            // address.
            return webClient.DownloadString(GET_MITIGATION_INFO_URI);
        }


        /// <summary>
        /// Updates mitigation information for the specified flaws of a build, using the given action and comment.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateMitigationInfo(string build_id, string action, string comment, string flaw_id_list)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (action != null)
            {
                queryVariables.Add("action", HttpUtility.UrlEncode(action));
            }
            if (comment != null)
            {
                queryVariables.Add("comment", HttpUtility.UrlEncode(comment));
            }
            if (flaw_id_list != null)
            {
                queryVariables.Add("flaw_id_list", HttpUtility.UrlEncode(flaw_id_list));
            }
            // A new collection each time, so a parameter passed as null in this call is absent
            // even if an earlier call sent it.
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(UPDATE_MITIGATION_INFO_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the getmitigationinfo API call.
        /// </summary>
        public const string GET_MITIGATION_INFO_URI = "api/getmitigationinfo.do";

        /// <summary>
        /// URI for the updatemitigationinfo API call.
        /// </summary>
        public const string UPDATE_MITIGATION_INFO_URI = "api/updatemitigationinfo.do";
        #endregion
    }
}
