using System;
using System.Threading;
using com.lanbenia.http.events;
using System.Collections.Specialized;
using com.lanbenia.http;
using com.lanbenia.http.util;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Wraps the calls that manage application profiles, builds, uploaded files and scans. Each call replaces the client's query string, so
    /// parameters never carry over from one call to the next.
    /// </summary>
    public sealed class UploadAPIWrapper : AbstractAPIWrapper
    {
        #region API method wrappers

        /// <summary>
        /// Begins the pre-scan of the uploaded files of the application's current build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string BeginPreScan(string app_id, string sandbox_id, string auto_scan, string scan_all_nonfatal_top_level_modules)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            if (auto_scan != null)
            {
                queryVariables.Add("auto_scan", HttpUtility.UrlEncode(auto_scan));
            }
            if (scan_all_nonfatal_top_level_modules != null)
            {
                queryVariables.Add("scan_all_nonfatal_top_level_modules", HttpUtility.UrlEncode(scan_all_nonfatal_top_level_modules));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(BEGIN_PRE_SCAN_URI);
        }

        /// <summary>
        /// Begins the scan of the selected modules of the application's current build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string BeginScan(string app_id, string modules, string scan_all_top_level_modules, string scan_selected_modules, string scan_previously_selected_modules, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (modules != null)
            {
                queryVariables.Add("modules", HttpUtility.UrlEncode(modules));
            }
            if (scan_all_top_level_modules != null)
            {
                queryVariables.Add("scan_all_top_level_modules", HttpUtility.UrlEncode(scan_all_top_level_modules));
            }
            if (scan_selected_modules != null)
            {
                queryVariables.Add("scan_selected_modules", HttpUtility.UrlEncode(scan_selected_modules));
            }
            if (scan_previously_selected_modules != null)
            {
                queryVariables.Add("scan_previously_selected_modules", HttpUtility.UrlEncode(scan_previously_selected_modules));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(BEGIN_SCAN_URI);
        }

        /// <summary>
        /// Creates an application profile.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string CreateApp(string app_name, string description, string vendor_id, string business_criticality, string policy, string business_unit, string business_owner, string business_owner_email, string teams, string origin, string industry, string app_type, string deployment_method, string web_application, string archer_app_name, string tags)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_name != null)
            {
                queryVariables.Add("app_name", HttpUtility.UrlEncode(app_name));
            }
            if (description != null)
            {
                queryVariables.Add("description", HttpUtility.UrlEncode(description));
            }
            if (vendor_id != null)
            {
                queryVariables.Add("vendor_id", HttpUtility.UrlEncode(vendor_id));
            }
            if (business_criticality != null)
            {
                queryVariables.Add("business_criticality", HttpUtility.UrlEncode(business_criticality));
            }
            if (policy != null)
            {
                queryVariables.Add("policy", HttpUtility.UrlEncode(policy));
            }
            if (business_unit != null)
            {
                queryVariables.Add("business_unit", HttpUtility.UrlEncode(business_unit));
            }
            if (business_owner != null)
            {
                queryVariables.Add("business_owner", HttpUtility.UrlEncode(business_owner));
            }
            if (business_owner_email != null)
            {
                queryVariables.Add("business_owner_email", HttpUtility.UrlEncode(business_owner_email));
            }
            if (teams != null)
            {
                queryVariables.Add("teams", HttpUtility.UrlEncode(teams));
            }
            if (origin != null)
            {
                queryVariables.Add("origin", HttpUtility.UrlEncode(origin));
            }
            if (industry != null)
            {
                queryVariables.Add("industry", HttpUtility.UrlEncode(industry));
            }
            if (app_type != null)
            {
                queryVariables.Add("app_type", HttpUtility.UrlEncode(app_type));
            }
            if (deployment_method != null)
            {
                queryVariables.Add("deployment_method", HttpUtility.UrlEncode(deployment_method));
            }
            if (web_application != null)
            {
                queryVariables.Add("web_application", HttpUtility.UrlEncode(web_application));
            }
            if (archer_app_name != null)
            {
                queryVariables.Add("archer_app_name", HttpUtility.UrlEncode(archer_app_name));
            }
            if (tags != null)
            {
                queryVariables.Add("tags", HttpUtility.UrlEncode(tags));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(CREATE_APP_URI);
        }

        /// <summary>
        /// Creates a build of an application, or of one of its sandboxes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string CreateBuild(string app_id, string version, string platform, string platform_id, string lifecycle_stage, string lifecycle_stage_id, string launch_date, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (version != null)
            {
                queryVariables.Add("version", HttpUtility.UrlEncode(version));
            }
            if (platform != null)
            {
                queryVariables.Add("platform", HttpUtility.UrlEncode(platform));
            }
            if (platform_id != null)
            {
                queryVariables.Add("platform_id", HttpUtility.UrlEncode(platform_id));
            }
            if (lifecycle_stage != null)
            {
                queryVariables.Add("lifecycle_stage", HttpUtility.UrlEncode(lifecycle_stage));
            }
            if (lifecycle_stage_id != null)
            {
                queryVariables.Add("lifecycle_stage_id", HttpUtility.UrlEncode(lifecycle_stage_id));
            }
            if (launch_date != null)
            {
                queryVariables.Add("launch_date", HttpUtility.UrlEncode(launch_date));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(CREATE_BUILD_URI);
        }

        /// <summary>
        /// Deletes an application profile.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DeleteApp(string app_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DELETE_APP_URI);
        }

        /// <summary>
        /// Deletes the latest build of an application, or of one of its sandboxes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string DeleteBuild(string app_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(DELETE_BUILD_URI);
        }

        /// <summary>
        /// Retrieves the profile of an application.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetAppInfo(string app_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_APP_INFO_URI);
        }

        /// <summary>
        /// Retrieves the list of application profiles.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetAppList(string include_user_info)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (include_user_info != null)
            {
                queryVariables.Add("include_user_info", HttpUtility.UrlEncode(include_user_info));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_APP_LIST_URI);
        }

        /// <summary>
        /// Retrieves a build of an application (the latest when build_id is null).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetBuildInfo(string app_id, string build_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_BUILD_INFO_URI);
        }

        /// <summary>
        /// Retrieves the builds of an application, or of one of its sandboxes.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetBuildList(string app_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_BUILD_LIST_URI);
        }

        /// <summary>
        /// Retrieves the files uploaded to a build (the latest when build_id is null).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetFileList(string app_id, string build_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_FILE_LIST_URI);
        }

        /// <summary>
        /// Retrieves the list of policies.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetPolicyList()
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();

            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_POLICY_LIST_URI);
        }

        /// <summary>
        /// Retrieves the modules that the pre-scan of a build found.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetPreScanResults(string app_id, string build_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_PRE_SCAN_RESULTS_URI);
        }

        /// <summary>
        /// Retrieves the list of vendors.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string GetVendorList()
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();

            webClient.QueryString = queryVariables;

            return webClient.DownloadString(GET_VENDOR_LIST_URI);
        }

        /// <summary>
        /// Removes an uploaded file from the application's current build.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string RemoveFile(string app_id, string file_id, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (file_id != null)
            {
                queryVariables.Add("file_id", HttpUtility.UrlEncode(file_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(REMOVE_FILE_URI);
        }

        /// <summary>
        /// Updates an application profile.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateApp(string app_id, string app_name, string description, string business_criticality, string policy, string business_unit, string business_owner, string business_owner_email, string teams, string origin, string industry, string app_type, string deployment_method, string archer_app_name, string tags, string custom_field_name, string custom_field_value)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (app_name != null)
            {
                queryVariables.Add("app_name", HttpUtility.UrlEncode(app_name));
            }
            if (description != null)
            {
                queryVariables.Add("description", HttpUtility.UrlEncode(description));
            }
            if (business_criticality != null)
            {
                queryVariables.Add("business_criticality", HttpUtility.UrlEncode(business_criticality));
            }
            if (policy != null)
            {
                queryVariables.Add("policy", HttpUtility.UrlEncode(policy));
            }
            if (business_unit != null)
            {
                queryVariables.Add("business_unit", HttpUtility.UrlEncode(business_unit));
            }
            if (business_owner != null)
            {
                queryVariables.Add("business_owner", HttpUtility.UrlEncode(business_owner));
            }
            if (business_owner_email != null)
            {
                queryVariables.Add("business_owner_email", HttpUtility.UrlEncode(business_owner_email));
            }
            if (teams != null)
            {
                queryVariables.Add("teams", HttpUtility.UrlEncode(teams));
            }
            if (origin != null)
            {
                queryVariables.Add("origin", HttpUtility.UrlEncode(origin));
            }
            if (industry != null)
            {
                queryVariables.Add("industry", HttpUtility.UrlEncode(industry));
            }
            if (app_type != null)
            {
                queryVariables.Add("app_type", HttpUtility.UrlEncode(app_type));
            }
            if (deployment_method != null)
            {
                queryVariables.Add("deployment_method", HttpUtility.UrlEncode(deployment_method));
            }
            if (archer_app_name != null)
            {
                queryVariables.Add("archer_app_name", HttpUtility.UrlEncode(archer_app_name));
            }
            if (tags != null)
            {
                queryVariables.Add("tags", HttpUtility.UrlEncode(tags));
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

            return webClient.DownloadString(UPDATE_APP_URI);
        }

        /// <summary>
        /// Updates a build (the latest when build_id is null).
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UpdateBuild(string app_id, string build_id, string version, string lifecycle_stage, string launch_date, string sandbox_id)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (build_id != null)
            {
                queryVariables.Add("build_id", HttpUtility.UrlEncode(build_id));
            }
            if (version != null)
            {
                queryVariables.Add("version", HttpUtility.UrlEncode(version));
            }
            if (lifecycle_stage != null)
            {
                queryVariables.Add("lifecycle_stage", HttpUtility.UrlEncode(lifecycle_stage));
            }
            if (launch_date != null)
            {
                queryVariables.Add("launch_date", HttpUtility.UrlEncode(launch_date));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            webClient.QueryString = queryVariables;

            return webClient.DownloadString(UPDATE_BUILD_URI);
        }

        /// <summary>
        /// Raised with the file path before an upload starts.
        /// </summary>
        internal event PreUploadAsyncDelegate PreUploadAsync;

        /// <summary>
        /// Raised for each progress step of an upload.
        /// </summary>
        internal event ProgressChangedAsyncDelegate ProgressChangedAsync;

        /// <summary>
        /// Uploads a file to the application's current build and waits until it is done. save_as,
        /// when set, is the name the file is saved under. An upload error is thrown to the caller.
        /// Parameters passed as null are not sent with the request.
        /// </summary>
        public string UploadFileAsync(string app_id, string file, string sandbox_id, string save_as)
        {
            // load all non-null parameters into a collection.

            NameValueCollection queryVariables = new NameValueCollection();
            if (app_id != null)
            {
                queryVariables.Add("app_id", HttpUtility.UrlEncode(app_id));
            }
            if (sandbox_id != null)
            {
                queryVariables.Add("sandbox_id", HttpUtility.UrlEncode(sandbox_id));
            }
            if (save_as != null)
            {
                queryVariables.Add("save_as", HttpUtility.UrlEncode(save_as));
            }
            webClient.QueryString = queryVariables;

            if (PreUploadAsync != null)
            {
                PreUploadAsync(file);
            }

            string result = null;
            Exception error = null;
            using (ManualResetEvent completed = new ManualResetEvent(false))
            {
                UploadProgressChangedEventHandler progressChanged = delegate(UploadProgressChangedEventArgs e)
                {
                    if (ProgressChangedAsync != null)
                    {
                        ProgressChangedAsync(e.ProgressPercentage, e.BytesSent, e.TotalBytesToSend, e.IsSignificant);
                    }
                };
                UploadFileCompletedEventHandler uploadCompleted = delegate(UploadFileCompletedEventArgs e)
                {
                    result = e.Result;
                    error = e.Error;
                    completed.Set();
                };
                webClient.UploadProgressChanged += progressChanged;
                webClient.UploadFileCompleted += uploadCompleted;
                try
                {
                    webClient.UploadFileAsync(UPLOAD_FILE_URI, file, null);
                    completed.WaitOne();
                }
                finally
                {
                    webClient.UploadProgressChanged -= progressChanged;
                    webClient.UploadFileCompleted -= uploadCompleted;
                }
            }

            if (error != null)
            {
                throw error;
            }

            return result;
        }

        #endregion

        #region Public Constants
        /// <summary>
        /// URI for the beginprescan API call.
        /// </summary>
        public const string BEGIN_PRE_SCAN_URI = "api/beginprescan.do";

        /// <summary>
        /// URI for the beginscan API call.
        /// </summary>
        public const string BEGIN_SCAN_URI = "api/beginscan.do";

        /// <summary>
        /// URI for the createapp API call.
        /// </summary>
        public const string CREATE_APP_URI = "api/createapp.do";

        /// <summary>
        /// URI for the createbuild API call.
        /// </summary>
        public const string CREATE_BUILD_URI = "api/createbuild.do";

        /// <summary>
        /// URI for the deleteapp API call.
        /// </summary>
        public const string DELETE_APP_URI = "api/deleteapp.do";

        /// <summary>
        /// URI for the deletebuild API call.
        /// </summary>
        public const string DELETE_BUILD_URI = "api/deletebuild.do";

        /// <summary>
        /// URI for the getappinfo API call.
        /// </summary>
        public const string GET_APP_INFO_URI = "api/getappinfo.do";

        /// <summary>
        /// URI for the getapplist API call.
        /// </summary>
        public const string GET_APP_LIST_URI = "api/getapplist.do";

        /// <summary>
        /// URI for the getbuildinfo API call.
        /// </summary>
        public const string GET_BUILD_INFO_URI = "api/getbuildinfo.do";

        /// <summary>
        /// URI for the getbuildlist API call.
        /// </summary>
        public const string GET_BUILD_LIST_URI = "api/getbuildlist.do";

        /// <summary>
        /// URI for the getfilelist API call.
        /// </summary>
        public const string GET_FILE_LIST_URI = "api/getfilelist.do";

        /// <summary>
        /// URI for the getpolicylist API call.
        /// </summary>
        public const string GET_POLICY_LIST_URI = "api/getpolicylist.do";

        /// <summary>
        /// URI for the getprescanresults API call.
        /// </summary>
        public const string GET_PRE_SCAN_RESULTS_URI = "api/getprescanresults.do";

        /// <summary>
        /// URI for the getvendorlist API call.
        /// </summary>
        public const string GET_VENDOR_LIST_URI = "api/getvendorlist.do";

        /// <summary>
        /// URI for the removefile API call.
        /// </summary>
        public const string REMOVE_FILE_URI = "api/removefile.do";

        /// <summary>
        /// URI for the updateapp API call.
        /// </summary>
        public const string UPDATE_APP_URI = "api/updateapp.do";

        /// <summary>
        /// URI for the updatebuild API call.
        /// </summary>
        public const string UPDATE_BUILD_URI = "api/updatebuild.do";

        /// <summary>
        /// URI for the uploadfile API call.
        /// </summary>
        public const string UPLOAD_FILE_URI = "api/uploadfile.do";
        #endregion
    }
}
