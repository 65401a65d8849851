using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the report calls. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class ResultsAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Retrieves the detailed report of a build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DetailedReport(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DETAILED_REPORT_URI);
        }

        /// <summary>
        /// Retrieves the detailed report of a build as PDF bytes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public byte[] DetailedReportPdf(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadData(DETAILED_REPORT_PDF_URI);
        }

        /// <summary>
        /// Retrieves the applications with their builds.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetAppBuilds(string report_changed_since, string only_latest, string include_in_progress)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (report_changed_since != null)
            {
                queryVariables.Add("report_changed_since", HttpUtility.UrlEncode(report_changed_since));
            }
            if (only_latest != null)
            {
                queryVariables.Add("only_latest", HttpUtility.UrlEncode(only_latest));
            }
            if (include_in_progress != null)
            {
                queryVariables.Add("include_in_progress", HttpUtility.UrlEncode(include_in_progress));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_APP_BUILDS_URI);
        }

        /// <summary>
        /// Retrieves the call stacks of a flaw of a build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetCallStacks(string build_id, string flaw_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (flaw_id != null)
            {
                queryVariables.Add("flaw_id", HttpUtility.UrlEncode(flaw_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_CALL_STACKS_URI);
        }

        /// <summary>
        /// Retrieves the summary report of a build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string SummaryReport(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(SUMMARY_REPORT_URI);
        }

        /// <summary>
        /// Retrieves the summary report of a build as PDF bytes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public byte[] SummaryReportPdf(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadData(SUMMARY_REPORT_PDF_URI);
        }

        /// <summary>
        /// Retrieves the third-party report of a build as PDF bytes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public byte[] ThirdPartyReportPdf(string build_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadData(THIRD_PARTY_REPORT_PDF_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the detailedreport API call.
        /// </summary>
        public const string DETAILED_REPORT_URI = "api/detailedreport.do";

        /// <summary>
        /// URI for the detailedreportpdf API call.
        /// </summary>
        public const string DETAILED_REPORT_PDF_URI = "api/detailedreportpdf.do";

        /// <summary>
        /// URI for the getappbuilds API call.
        /// </summary>
        public const string GET_APP_BUILDS_URI = "api/getappbuilds.do";

        /// <summary>
        /// URI for the getcallstacks API call.
        /// </summary>
        public const string GET_CALL_STACKS_URI = "api/getcallstacks.do";

        /// <summary>
        /// URI for the summaryreport API call.
        /// </summary>
        public const string SUMMARY_REPORT_URI = "api/summaryreport.do";

        /// <summary>
        /// URI for the summaryreportpdf API call.
        /// </summary>
        public const string SUMMARY_REPORT_PDF_URI = "api/summaryreportpdf.do";

        /// <summary>
        /// URI for the thirdpartyreportpdf API call.
        /// </summary>
        public const string THIRD_PARTY_REPORT_PDF_URI = "api/thirdpartyreportpdf.do";
        #endregion
    }
}
