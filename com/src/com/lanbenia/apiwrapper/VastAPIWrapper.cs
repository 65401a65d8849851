using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the shared report calls. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class VastAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Retrieves the shared reports of an application (only the given one when shared_report_id is set).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetSharedReportInfo(string app_id, string shared_report_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (shared_report_id != null)
            {
                queryVariables.Add("shared_report_id", HttpUtility.UrlEncode(shared_report_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_SHARED_REPORT_INFO_URI);
        }

        /// <summary>
        /// Retrieves the shared reports of an application.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetSharedReportList(string app_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_SHARED_REPORT_LIST_URI);
        }

        /// <summary>
        /// Retrieves a shared report.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string SharedReport(string app_id, string shared_report_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (shared_report_id != null)
            {
                queryVariables.Add("shared_report_id", HttpUtility.UrlEncode(shared_report_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(SHARED_REPORT_URI);
        }

        /// <summary>
        /// Retrieves a shared report as PDF bytes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public byte[] SharedReportPdf(string app_id, string shared_report_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (shared_report_id != null)
            {
                queryVariables.Add("shared_report_id", HttpUtility.UrlEncode(shared_report_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadData(SHARED_REPORT_PDF_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the getsharedreportinfo API call.
        /// </summary>
        public const string GET_SHARED_REPORT_INFO_URI = "api/getsharedreportinfo.do";

        /// <summary>
        /// URI for the getsharedreportlist API call.
        /// </summary>
        public const string GET_SHARED_REPORT_LIST_URI = "api/getsharedreportlist.do";

        /// <summary>
        /// URI for the sharedreport API call.
        /// </summary>
        public const string SHARED_REPORT_URI = "api/sharedreport.do";

        /// <summary>
        /// URI for the sharedreportpdf API call.
        /// </summary>
        public const string SHARED_REPORT_PDF_URI = "api/sharedreportpdf.do";
        #endregion
    }
}
