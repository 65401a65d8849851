using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the Archer and flaw report calls. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class ArcherAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Retrieves the Archer report.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string Archer(string app_id, string period, string from_date, string to_date, string scan_type)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (period != null)
            {
                queryVariables.Add("period", HttpUtility.UrlEncode(period));
            }
            if (from_date != null)
            {
                queryVariables.Add("from_date", HttpUtility.UrlEncode(from_date));
            }
            if (to_date != null)
            {
                queryVariables.Add("to_date", HttpUtility.UrlEncode(to_date));
            }
            if (scan_type != null)
            {
                queryVariables.Add("scan_type", HttpUtility.UrlEncode(scan_type));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(ARCHER_URI);
        }

        /// <summary>
        /// Starts an Archer report and returns the token to download it with.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GenerateArcherReport(string app_id, string period, string from_date, string to_date, string scan_type)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (period != null)
            {
                queryVariables.Add("period", HttpUtility.UrlEncode(period));
            }
            if (from_date != null)
            {
                queryVariables.Add("from_date", HttpUtility.UrlEncode(from_date));
            }
            if (to_date != null)
            {
                queryVariables.Add("to_date", HttpUtility.UrlEncode(to_date));
            }
            if (scan_type != null)
            {
                queryVariables.Add("scan_type", HttpUtility.UrlEncode(scan_type));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GENERATE_ARCHER_REPORT_URI);
        }

        /// <summary>
        /// Retrieves the Archer report of a token (the latest when token is null).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DownloadArcherReport(string token)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (token != null)
            {
                queryVariables.Add("token", HttpUtility.UrlEncode(token));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DOWNLOAD_ARCHER_REPORT_URI);
        }

        /// <summary>
        /// Starts a flaw report and returns the token to download it with.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GenerateFlawReport(string app_id_list, string scan_type)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id_list != null)
            {
                queryVariables.Add("app_id_list", HttpUtility.UrlEncode(app_id_list));
            }
            if (scan_type != null)
            {
                queryVariables.Add("scan_type", HttpUtility.UrlEncode(scan_type));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GENERATE_FLAW_REPORT_URI);
        }

        /// <summary>
        /// Retrieves the flaw report of a token (the latest when token is null).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DownloadFlawReport(string token)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (token != null)
            {
                queryVariables.Add("token", HttpUtility.UrlEncode(token));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DOWNLOAD_FLAW_REPORT_URI);
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the archer API call.
        /// </summary>
        public const string ARCHER_URI = "api/archer.do";

        /// <summary>
        /// URI for the generatearcherreport API call.
        /// </summary>
        public const string GENERATE_ARCHER_REPORT_URI = "api/generatearcherreport.do";

        /// <summary>
        /// URI for the downloadarcherreport API call.
        /// </summary>
        public const string DOWNLOAD_ARCHER_REPORT_URI = "api/downloadarcherreport.do";

        /// <summary>
        /// URI for the generateflawreport API call.
        /// </summary>
        public const string GENERATE_FLAW_REPORT_URI = "api/generateflawreport.do";

        /// <summary>
        /// URI for the downloadflawreport API call.
        /// </summary>
        public const string DOWNLOAD_FLAW_REPORT_URI = "api/downloadflawreport.do";
        #endregion
    }
}
