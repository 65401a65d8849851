/*
 * Turns parsed command-line options into calls on a family of API wrapper objects and prints,
 * saves or logs what comes back. Main hands the arguments to the nested parser class, which fills
 * an Options object through attribute-driven parsing and may open a log file. It then either runs
 * one action through SwitchOptions or replays one action per row of a CSV input file against the
 * same Options object. Simple actions build a fresh wrapper, pass option values (enum options
 * converted to request text by APICallText.ToString), check the response for error elements and
 * print it. Composite actions such as UploadAndScan chain several of these, writing identifiers
 * parsed from one XML response into the Options fields the next call reads. A null return is the
 * shared failure signal, and ThrowException turns failures into exceptions only after
 * ThrowExceptions(true) has been called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using com.lanbenia.apiwrapper;
using com.lanbenia.apiwrapper.cli;

namespace com.lanbenia.apiwrapper.cli
{
    /// <summary>
    /// The nested enums are the value sets for enum-typed options. When a member has no APICallText
    /// attribute, its member name is the text APICallText.ToString sends to a wrapper.
    /// </summary>
    public static class LanneRelommand
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value means no action was parsed.
        /// OptionsWithIncompatibleArguments and CreateLogWriter test _action against 0, and
        /// SwitchOptions rejects 0 through its default branch. A new member also needs a case in
        /// SwitchOptions, or it ends in the Invalid Action parse error.
        /// </summary>
        internal enum Action
        {
            BeginPreScan = 1,
            BeginScan,
            CreateApp,
            CreateBuild,
            CreateSandbox,
            DeleteApp,
            DeleteBuild,
            GetAppInfo,
            GetAppList,
            GetBuildInfo,
            GetBuildList,
            GetFileList,
            GetPolicyList,
            GetPreScanResults,
            GetSandboxList,
            GetVendorList,
            RemoveFile,
            UpdateApp,
            UpdateBuild,
            UploadFile,
            PromoteSandbox,
            UpdateSandbox,
            DetailedReport,
            GetAppBuilds,
            GetCallStacks,
            SummaryReport,
            ThirdPartyReport,
            CreateTeam,
            CreateUser,
            DeleteTeam,
            DeleteUser,
            GetCurriculumList,
            GetTeamList,
            GetTrackList,
            GetUserInfo,
            GetUserList,
            UpdateTeam,
            UpdateUser,
            Archer,
            GenerateArcherReport,
            DownloadArcherReport,
            GenerateFlawReport,
            DownloadFlawReport,
            GetMitigationInfo,
            UpdateMitigationInfo,
            GetSharedReportInfo,
            GetSharedReportList,
            SharedReport,
            /// <summary>
            /// The members from AllDetailedReports to the end are composite actions. SwitchOptions
            /// sends them to multi-step methods that print progress lines, not to a single wrapper
            /// call that prints the raw response.
            /// </summary>
            AllDetailedReports,
            PassFail,
            SwitchToSaml,
            UploadAndScan,
            UploadAndScanByAppId,
        }

        /// <summary>
        /// Unlike the other option enums, this one starts at 0. An unset field therefore already
        /// holds VeryHigh, a defined value, and converts to "Very High" instead of null. CreateApp,
        /// UpdateApp and UploadAndScan's progress message always carry a criticality.
        /// </summary>
        internal enum Business_Criticality
        {
            /// <summary>
            /// A member with an attribute sends the attribute text, so VeryHigh becomes "Very
            /// High". High, Medium and Low have no attribute and send their own names.
            /// </summary>
            [APICallText("Very High")]
            VeryHigh = 0,
            High,
            Medium,
            Low,
            [APICallText("Very Low")]
            VeryLow,
        }

        /// <summary>
        /// Starts at 1, as most option enums here do. When the option is absent the field stays 0,
        /// Enum.IsDefined fails, and APICallText.ToString hands null to the wrapper.
        /// </summary>
        internal enum Deployment_Type
        {
            [APICallText("Not Specified")]
            NotSpecified = 1,
            [APICallText("Web Based")]
            WebBased,
            [APICallText("Enterprise Application Enhancement")]
            EnterpriseApplicationEnhancement,
            /// <summary>
            /// The attribute supplies "Client/Server", a slash that cannot appear in an identifier.
            /// EnterpriseApplicationEnhancement and the others map their spaced forms the same way.
            /// </summary>
            [APICallText("Client/Server")]
            ClientServer,
            Mobile,
            [APICallText("Stand Alone")]
            StandAlone,
        }

        /// <summary>
        /// xml is member 0 and so the default when --format is absent. pdf routes the report
        /// actions to their byte[] methods and names the output files AllDetailedReports writes.
        /// csv goes through GetCsvString, and text reaches the unsupported-format branch of
        /// PrintReport.
        /// </summary>
        internal enum Format
        {
            xml,
            pdf,
            csv,
            text,
        }

        /// <summary>
        /// Starts at 1, so an unset industry converts to null. Multi-word members send their
        /// spaced, capitalised attribute text, and single-word members send their names unchanged.
        /// </summary>
        internal enum Industry
        {
            [APICallText("Not Specified")]
            NotSpecified = 1,
            Aerospace,
            Agriculture,
            Apparel,
            [APICallText("Automotive and Transport")]
            AutomotiveAndTransport,
            Banking,
            Beverages,
            Biotechnology,
            [APICallText("Business Services")]
            BusinessServices,
            [APICallText("Charitable Organizations")]
            CharitableOrganizations,
            Chemicals,
            Communications,
            [APICallText("Computer Hardware")]
            ComputerHardware,
            Software,
            Consulting,
            Construction,
            [APICallText("Consumer Products Manufacturers")]
            ConsumerProductsManufacturers,
            [APICallText("Consumer Services")]
            ConsumerServices,
            [APICallText("Cultural Institutions")]
            CulturalInstitutions,
            Education,
            Electronics,
            Energy,
            Engineering,
            Environmental,
            Finance,
            /// <summary>
            /// FoodAndBeverage sends "Food &amp; Beverage", with the ampersand as part of the
            /// string handed to CreateApp or UpdateApp. The same applies to MediaAndEntertainment.
            /// </summary>
            [APICallText("Food & Beverage")]
            FoodAndBeverage,
            Foundations,
            Government,
            Healthcare,
            Hospitality,
            Manufacturing,
            Insurance,
            Recreation,
            Machinery,
            [APICallText("Media & Entertainment")]
            MediaAndEntertainment,
            [APICallText("Membership Organizations")]
            MembershipOrganizations,
            [APICallText("Metals and Mining")]
            MetalsAndMining,
            Pharmaceuticals,
            [APICallText("Real Estate")]
            RealEstate,
            Retail,
            [APICallText("Security Products and Services")]
            SecurityProductsAndServices,
            Technology,
            [APICallText("Telecommunications Equipment")]
            TelecommunicationsEquipment,
            Telecommunications,
            Transportation,
            Other,
            Utilities,
        }

        /// <summary>
        /// Starts at 1, so an unset application type converts to null. The attribute texts carry
        /// the slashes and hyphens the identifiers cannot.
        /// </summary>
        internal enum App_Type
        {
            [APICallText ("Not Specified")]
            NotSpecified = 1,
            /// <summary>
            /// Example: ApplicationDesignConstructionIDEAnalysis is sent as "Application
            /// Design/Construction/IDE/Analysis". CRM, Consumer and the other members without
            /// attributes go out as their names.
            /// </summary>
            [APICallText("Application Design/Construction/IDE/Analysis")]
            ApplicationDesignConstructionIDEAnalysis,
            [APICallText("Application Life-Cycle Management")]
            ApplicationLifeCycleManagement,
            [APICallText("Application Server/Integration Server")]
            ApplicationServerIntegrationServer,
            [APICallText("Back-Office Enterprise")]
            BackOfficeEnterprise,
            CRM,
            [APICallText("Collaboration/Groupware/Messaging")]
            CollaborationGroupwareMessaging,
            Consumer,
            [APICallText("Content Management/Authoring")]
            ContentManagementAuthoring,
            Engineering,
            [APICallText("Enterprise Resource Planning")]
            EnterpriseResourcePlanning,
            [APICallText("Information Access/Delivery/Mining/Portal")]
            InformationAccessDeliveryMiningPortal,
            [APICallText("Information/Data Management/Database")]
            InformationDataManagementDatabase,
            [APICallText("Middleware/Message-oriented/Transaction")]
            MiddlewareMessageOrientedTransaction,
            [APICallText("Network Management")]
            NetworkManagement,
            Networking,
            Other,
            [APICallText("Other Development Tools")]
            OtherDevelopmentTools,
            Security,
            [APICallText("ServerWare/Clustering/Web/VM")]
            ServerWareClusteringWebVM,
            Storage,
            [APICallText("System-Level Software")]
            SystemLevelSoftware,
            [APICallText("Systems Management")]
            SystemsManagement,
            [APICallText("Testing Tools")]
            TestingTools
        }

        /// <summary>
        /// Starts at 1, so an unset origin converts to null and CreateApp or UpdateApp receive no
        /// origin text.
        /// </summary>
        internal enum Origin
        {
            [APICallText("Not Specified")]
            NotSpecified = 1,
            /// <summary>
            /// "3rd party library" begins with a digit and uses lower case, so it can only come
            /// from the attribute. The member name would send "ThirdPartyLibrary".
            /// </summary>
            [APICallText("3rd party library")]
            ThirdPartyLibrary,
            [APICallText("Purchased Application")]
            PurchasedApplication,
            Contractor,
            [APICallText("Internally Developed")]
            InternallyDeveloped,
            [APICallText("Open Source")]
            OpenSource,
            [APICallText("Outsourced Team")]
            OutsourcedTeam,
        }

        /// <summary>
        /// The values start at 1 so that 0 means the option was not given. CreateBuildUploadAndScan
        /// relies on this when it compares _auto_scan with 0.
        /// </summary>
        internal enum TrueOrFalse
        {
            /// <summary>
            /// The @ prefix only lets the keywords serve as member names. Enum.ToString gives
            /// "true" and "false" without it, and that is the text APICallText.ToString sends.
            /// </summary>
            @true = 1,
            @false,
        }

        /// <summary>
        /// No member has an attribute, so the lower-case names themselves, such as "fp" or
        /// "acceptrisk", are what UpdateMitigationInfo sends. Starting at 1 leaves 0 for an unset
        /// value.
        /// </summary>
        internal enum Mitigation_Action
        {
            comment = 1,
            fp,
            appdesign,
            osenv,
            netenv,
            rejected,
            accepted,
            remediated,
            acceptrisk,
        }

        /// <summary>
        /// Starts at 1; CreateBuild and UpdateBuild send null when no stage is given. CreateBuild
        /// also sends _lifecycle_stage_id separately.
        /// </summary>
        internal enum Lifecycle_Stage
        {
            [APICallText("Not Specified")]
            NotSpecified = 1,
            [APICallText("In Development (pre-Alpha)")]
            InDevelopmentPreAlpha,
            [APICallText("Internal or Alpha Testing")]
            InternalOrAlphaTesting,
            [APICallText("External or Beta Testing")]
            ExternalOrBetaTesting,
            /// <summary>
            /// Parentheses and spaces in the attribute text are part of the value sent. The member
            /// name carries none of them.
            /// </summary>
            [APICallText("Deployed (In production and actively developed)")]
            DeployedInProductionAndActivelyDeveloped,
            [APICallText("Maintenance (only bug fixes)")]
            MaintenanceOnlyBugFixes,
            [APICallText("Cannot Disclose")]
            CannotDisclose,
        }

        /// <summary>
        /// Starts at 1; CreateBuild sends the converted platform alongside _platform_id, and an
        /// unset platform converts to null.
        /// </summary>
        internal enum Platform
        {
            [APICallText("Not Specified")]
            NotSpecified = 1,
            Windows,
            Solaris,
            Linux,
            Java,
            [APICallText("Windows Mobile")]
            WindowsMobile,
            J2ME,
            ColdFusion,
            PHP,
            Android,
            iOS,
            Ruby,
        }

        /// <summary>
        /// Classifies build status strings read from build info responses. Every test uses
        /// String.Compare(string, string), which is case-sensitive and compares whole strings. A
        /// null status equals none of the constants, so every helper returns false for it.
        /// </summary>
        private sealed class Build
        {
            /// <summary>
            /// These texts must match the status values in responses exactly, including hyphens and
            /// capitals, because each helper tests for whole-string equality.
            /// </summary>
            private static readonly string INCOMPLETE = "Incomplete";
            private static readonly string NOT_SUBMITTED_TO_ENGINE = "Not Submitted to Engine";
            private static readonly string SUBMITTED_TO_ENGINE = "Submitted to Engine";
            private static readonly string SCAN_ERRORS = "Scan Errors";
            private static readonly string SCAN_IN_PROCESS = "Scan In Process";
            private static readonly string RESULTS_READY = "Results Ready";
            private static readonly string PRESCAN_SUBMITTED = "Pre-Scan Submitted";
            private static readonly string PREFLIGHT_SUBMITTED = "Preflight Submitted";
            private static readonly string PRESCAN_FAILED = "Pre-Scan Failed";
            private static readonly string PRESCAN_SUCCESS = "Pre-Scan Success";
            private static readonly string PREFLIGHT_SUCCESS = "Preflight Success";
            private static readonly string NO_MODULES_DEFINED = "No Modules Defined";
            private static readonly string PRESCAN_CANCELLED = "Pre-Scan Cancelled";
            private static readonly string CONDITIONAL_PASS = "Conditional Pass";
            private static readonly string PASS = "Pass";

            /// <summary>
            /// True only for the cancelled and failed pre-scan states; no Preflight spelling is
            /// listed for these two.
            /// </summary>
            public static bool IsPreScanIncomplete(String status)
            {
                return (String.Compare(status, PRESCAN_CANCELLED) == 0) ||
                       (String.Compare(status, PRESCAN_FAILED) == 0);
            }

            /// <summary>
            /// Covers builds that stopped without a scan: plain Incomplete, No Modules Defined, and
            /// the two failed pre-scan states. CreateBuildUploadAndScan combines it with
            /// IsInProgress to explain why a new build could not be created.
            /// </summary>
            public static bool IsIncomplete(String status)
            {
                return (String.Compare(status, INCOMPLETE) == 0) ||
                       (String.Compare(status, NO_MODULES_DEFINED) == 0) ||
                       IsPreScanIncomplete(status);
            }

            /// <summary>
            /// Each submitted pre-scan state has two spellings, Pre-Scan and Preflight, and both
            /// count.
            /// </summary>
            public static bool IsPreScanSubmitted(String status)
            {
                return (String.Compare(status, PRESCAN_SUBMITTED) == 0) ||
                       (String.Compare(status, PREFLIGHT_SUBMITTED) == 0);
            }

            /// <summary>
            /// Both spellings of a successful pre-scan count. IsInProgress builds on this test.
            /// </summary>
            public static bool IsPreScanSuccess(String status)
            {
                return (String.Compare(status, PRESCAN_SUCCESS) == 0) ||
                       (String.Compare(status, PREFLIGHT_SUCCESS) == 0);
            }

            /// <summary>
            /// A successful pre-scan counts as in progress because the full scan has not finished.
            /// Results Ready and Scan Errors are in neither this set nor IsIncomplete's set, so
            /// both return false from both helpers.
            /// </summary>
            public static bool IsInProgress(String status)
            {
                return IsPreScanSubmitted(status) ||
                       IsPreScanSuccess(status) ||
                       (String.Compare(status, SCAN_IN_PROCESS) == 0) ||
                       (String.Compare(status, SUBMITTED_TO_ENGINE) == 0);
            }

            /// <summary>
            /// Only the exact text Pass is a pass; Conditional Pass fails this test and is matched
            /// by the next helper.
            /// </summary>
            public static bool IsPolicyCompliancePass(String status)
            {
                return (String.Compare(status, PASS) == 0);
            }

            public static bool IsPolicyComplianceConditionalPass(String status)
            {
                return (String.Compare(status, CONDITIONAL_PASS) == 0);
            }
        }

        /// <summary>
        /// Attached to enum members whose request text differs from their name. AllowMultiple is
        /// false, so GetCustomAttribute finds at most one per member.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        private sealed class APICallText : System.Attribute
        {
            private string _apiText;

            internal string APIText
            {
                get { return _apiText; }
                private set { _apiText = value; }
            }

            public APICallText(string apiCallText)
            {
                APIText = apiCallText;
            }

            /// <summary>
            /// Converts an option enum value to the string passed to a wrapper. A value outside the
            /// enum, such as 0 for the 1-based enums when the option was absent, yields null. For a
            /// defined value the attribute on the member's field supplies the text, and without one
            /// the member name is used. So Industry.FoodAndBeverage gives "Food &amp; Beverage",
            /// Industry.Banking gives "Banking" and TrueOrFalse.@false gives "false".
            /// </summary>
            internal static string ToString(System.Enum enumElement)
            {
                string enumValue = null;

                Type type = enumElement.GetType();
                // The IsDefined check keeps undefined values away from the field lookup. Such a
                // value has no field of its own, and its ToString would only be a number.
                if (Enum.IsDefined(type, enumElement))
                {
                    String name = enumElement.ToString();
                    APICallText apiCallText = null;

                    // Any failure in the attribute lookup is swallowed and apiCallText stays null.
                    // The plain member name is then sent instead of the command failing.
                    try
                    {
                        apiCallText = (APICallText)Attribute.
                            GetCustomAttribute(type.GetField(name),
                                               typeof(APICallText));
                    }
                    catch { }

                    if (apiCallText != null)
                    {
                        enumValue = apiCallText.APIText;
                    }
                    else
                    {
                        enumValue = name;
                    }
                }

                return enumValue;
            }
        }

        /// <summary>
        /// Each field is declared with an Option attribute whose first argument is one of the name
        /// constants below. This class's own code reads the fields directly and also writes back
        /// into them, so composite actions leave resolved values such as _app_id, _build_id and
        /// _sandbox_id behind. DebuggerDisplay shows action and format, the two fields that choose
        /// most code paths.
        /// </summary>
        [DebuggerDisplay("a = {_action}, f = {_format}")]
        internal sealed class Options : com.lanbenia.apiwrapper.cli.Parser.CommandLineOptionsBase
        {
            /// <summary>
            /// These strings are the option names users type and the header cells a CSV input file
            /// must use, since ParseCsvFileArgsList prefixes each header with a dash. FORMAT is
            /// also returned by OptionsWithIncompatibleArguments to name the rejected option.
            /// </summary>
            private const string ACTION = "action";
            private const string API1 = "api1";
            private const string API2 = "api2";
            private const string API3 = "api3";
            private const string API4 = "api4";
            private const string APP_ID = "appid";
            private const string APP_ID_LIST = "appidlist";
            private const string APP_NAME = "appname";
            private const string APP_TYPE = "apptype";
            private const string ARCHER_APP_NAME = "archerappname";
            private const string AUTO_SCAN = "autoscan";
            private const string BUILD_ID = "buildid";
            private const string BUSINESS_CRITICALITY = "criticality";
            private const string BUSINESS_OWNER = "businessowner";
            private const string BUSINESS_OWNER_EMAIL = "businessowneremail";
            private const string BUSINESS_UNIT = "businessunit";
            private const string COMMENT = "comment";
            private const string CREATE_PROFILE = "createprofile";
            private const string CREATE_SANDBOX = "createsandbox";
            private const string CUSTOM_FIELD_NAME = "customfieldname";
            private const string CUSTOM_FIELD_VALUE = "customfieldvalue";
            private const string CUSTOM_FIVE = "custom5";
            private const string CUSTOM_FOUR = "custom4";
            private const string CUSTOM_ID = "customid";
            private const string CUSTOM_ONE = "custom1";
            private const string CUSTOM_THREE = "custom3";
            private const string CUSTOM_TWO = "custom2";
            private const string DEBUG = "debug";
            private const string DEPLOYMENT_TYPE = "deploymenttype";
            private const string DESCRIPTION = "description";
            private const string ELEARNING_CURRICULUM = "elearningcurriculum";
            private const string ELEARNING_MANAGER = "elearningmanager";
            private const string ELEARNING_TRACK = "elearningtrack";
            private const string EMAIL_ADDRESS = "emailaddress";
            private const string EXCLUDE = "exclude";
            private const string FILE = "filepath";
            private const string FILE_ID = "fileid";
            private const string FIRST_NAME = "firstname";
            private const string FLAW_ID = "flawid";
            private const string FLAW_ID_LIST = "flawidlist";
            private const string FORMAT = "format";
            private const string FROM_DATE = "fromdate";
            private const string HELP = "help";
            private const string INCLUDE = "include";
            private const string INCLUDE_IN_PROGRESS = "includeinprogress";
            private const string INCLUDE_USER_INFO = "includeuserinfo";
            private const string INDUSTRY = "industry";
            private const string INPUT_FILEPATH = "inputfilepath";
            private const string IS_ELEARNING_MANAGER = "iselearningmanager";
            private const string IS_SAML_USER = "issamluser";
            private const string KEEP_ELEARNING_ACTIVE = "keepelearningactive";
            private const string LAST_NAME = "lastname";
            private const string LAUNCH_DATE = "launchdate";
            private const string LIFECYCLE_STAGE = "lifecyclestage";
            private const string LIFECYCLE_STAGE_ID = "lifecyclestageid";
            private const string LOG_FILEPATH = "logfilepath";
            private const string LOGIN_ACCOUNT_TYPE = "loginaccounttype";
            private const string LOGIN_ENABLED = "loginenabled";
            private const string MEMBERS = "members";
            private const string MITIGATION_ACTION = "mitigationaction";
            private const string MODULES = "modules";
            private const string NEW_CUSTOM_ID = "newcustomid";
            private const string ONLY_LATEST = "onlylatest";
            private const string ORIGIN = "origin";
            private const string OUTPUT_FILEPATH = "outputfilepath";
            private const string OUTPUT_FOLDERPATH = "outputfolderpath";
            private const string PATTERN = "pattern";
            private const string PERIOD = "period";
            private const string PHONE = "phone";
            private const string PHOST = "phost";
            private const string PLATFORM = "platform";
            private const string PLATFORM_ID = "platformid";
            private const string POLICY = "policy";
            private const string PPASSWORD = "ppassword";
            private const string PPORT = "pport";
            private const string PUSER = "puser";
            private const string REPLACEMENT = "replacement";
            private const string REPORT_CHANGED_SINCE = "reportchangedsince";
            private const string REQUIRES_TOKEN = "requirestoken";
            private const string ROLES = "roles";
            private const string SANDBOX_ID = "sandboxid";
            private const string SANDBOX_NAME = "sandboxname";
            private const string SAVE_AS = "saveas";
            /// <summary>
            /// Here the typed option names differ from the constant names: users write "toplevel",
            /// "selected" and "selectedpreviously".
            /// </summary>
            private const string SCAN_ALL_TOP_LEVEL_MODULES = "toplevel";
            private const string SCAN_SELECTED_MODULES = "selected";
            private const string SCAN_PREVIOUSLY_SELECTED_MODULES = "selectedpreviously";
            private const string SCAN_ALL_NONFATAL_TOP_LEVEL_MODULES = "scanallnonfataltoplevel";
            private const string SCAN_TYPE = "scantype";
            private const string SHARED_REPORT_ID = "sharedreportid";
            private const string TAGS = "tags";
            private const string TEAM_ID = "teamid";
            private const string TEAM_NAME = "teamname";
            private const string TEAMS = "teams";
            private const string TO_DATE = "todate";
            private const string TOKEN = "token";
            private const string USERNAME = "username";
            private const string VENDOR_ID = "vendorid";
            private const string VERSION = "version";
            private const string VID = "vid";
            private const string VKEY = "vkey";
            private const string VPASSWORD = "vpassword";
            private const string VUSER = "vuser";
            private const string WEB_APPLICATION = "webapplication";

            /// <summary>
            /// Parsed once and required. Its value drives SwitchOptions, the format checks in
            /// OptionsWithIncompatibleArguments, the messages of IsValidXML and the header
            /// CreateLogWriter writes.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(ACTION,
                DisplayEnumOptions = true,
                ParseOnce = true,
                Required = true)]
            internal Action _action;
            /// <summary>
            /// Alternative to --vuser. SetUpCredentials base64-decodes it as UTF-8 and uses it only
            /// when _vuser is empty and no --vid is given. Its set names pair it with --vuser and
            /// with the id and key options.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(API1,
                ParseOnce = true,
                HelpText = "API one",
                MutuallyExclusiveSet = "vuser_set, ssoid_set1, ssokey_set1")]
            internal string _api1;
            /// <summary>
            /// Password counterpart of _api1. It is decoded the same way and used only when
            /// _vpassword is empty and --vid is absent.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(API2,
                ParseOnce = true,
                HelpText = "API two",
                MutuallyExclusiveSet = "vpassword_set, ssoid_set2, ssokey_set2")]
            internal string _api2;
            /// <summary>
            /// Fallback for --puser, decoded from base64 and read only when a proxy host is given
            /// and --puser is empty.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(API3,
                ParseOnce = true,
                HelpText = "API three",
                MutuallyExclusiveSet = "puser_set")]
            internal string _api3;
            /// <summary>
            /// Fallback for --ppassword under the same conditions as _api3.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(API4,
                ParseOnce = true,
                HelpText = "API four",
                MutuallyExclusiveSet = "ppassword_set")]
            internal string _api4;
            /// <summary>
            /// Input for most application-scoped actions. UploadAndScan and PassFail overwrite it
            /// with the id they locate by name, so after those flows it holds the resolved id.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(APP_ID,
                HelpText = "Application ID",
                RequiredBy = new object[] {"action", Action.UploadAndScanByAppId,
                                                     Action.BeginPreScan, Action.BeginScan,
                                                     Action.CreateBuild, Action.CreateSandbox, Action.DeleteApp,
                                                     Action.DeleteBuild, Action.GetAppInfo,
                                                     Action.GetBuildInfo, Action.GetBuildList, Action.GetFileList,
                                                     Action.GetPreScanResults, Action.GetSandboxList, Action.RemoveFile,
                                                     Action.UpdateApp, Action.UpdateBuild, Action.UploadFile,
                                                     Action.GetSharedReportInfo, Action.GetSharedReportList,
                                                     Action.SharedReport},
                OptionalBy = new object[] {"action", Action.Archer, Action.GenerateArcherReport})]
            internal string _app_id;
            /// <summary>
            /// Passed unchanged, with _scan_type, to the flaw report request; no splitting of the
            /// list happens in this file.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(APP_ID_LIST,
                HelpText = "Application ID List (csv)",
                OptionalBy = new object[] {"action", Action.GenerateFlawReport})]
            internal string _app_id_list;
            /// <summary>
            /// ParseAppId matches it case-insensitively against app_name attributes.
            /// UploadAndScanByAppId replaces it with the name found for _app_id, and later progress
            /// messages show that name.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(APP_NAME,
                HelpText = "Application Name",
                RequiredBy = new object[] {"action", Action.PassFail, Action.UploadAndScan,
                                                     Action.CreateApp},
                OptionalBy = new object[] {"action", Action.UpdateApp})]
            internal string _app_name;
            /// <summary>
            /// Unset leaves 0, which converts to null for CreateApp and UpdateApp.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(APP_TYPE,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal App_Type _app_type;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ARCHER_APP_NAME,
                HelpText = "Archer Application Name",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _archer_app_name;
            /// <summary>
            /// Left at 0 when absent. CreateBuildUploadAndScan then sets it to true unless
            /// --include or --exclude is given. Filters are applied only on the non-automatic path,
            /// so they can still take effect.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(AUTO_SCAN,
                HelpText = "True if you want to automatically submit a full scan of the application following a successful prescan",
                MutuallyExclusiveSet = "include_set, exclude_set",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId,
                                                     Action.BeginPreScan})]
            internal TrueOrFalse _auto_scan;
            /// <summary>
            /// Optional for build queries. CreateBuildUploadAndScan and PassFail store the id they
            /// parse here before the calls that read it.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(BUILD_ID,
                HelpText = "Build ID",
                RequiredBy = new object[] {"action", Action.DetailedReport, Action.GetCallStacks, Action.SummaryReport,
                                                     Action.ThirdPartyReport, Action.GetMitigationInfo, Action.UpdateMitigationInfo,
                                                     Action.PromoteSandbox},
                OptionalBy = new object[] {"action", Action.GetBuildInfo, Action.GetFileList, Action.GetPreScanResults,
                                                     Action.UpdateBuild})]
            internal string _build_id;
            /// <summary>
            /// The custom default equals the enum's 0 member, so leaving the option out and giving
            /// VeryHigh both send "Very High".
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(BUSINESS_CRITICALITY,
                CustomDefaultValue = Business_Criticality.VeryHigh,
                DisplayEnumOptions = true,
                RequiredBy = new object[] {"action", Action.CreateApp, Action.UpdateApp},
                OptionalBy = new object[] {"action", Action.UploadAndScan})]
            internal Business_Criticality _business_criticality;
            [com.lanbenia.apiwrapper.cli.Parser.Option(BUSINESS_OWNER,
                HelpText = "Business Owner",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _business_owner;
            [com.lanbenia.apiwrapper.cli.Parser.Option(BUSINESS_OWNER_EMAIL,
                HelpText = "Business Owner's e-mail address",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _business_owner_email;
            [com.lanbenia.apiwrapper.cli.Parser.Option(BUSINESS_UNIT,
                HelpText = "Business Unit",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _business_unit;
            /// <summary>
            /// Sent with the converted mitigation action and the flaw id list.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(COMMENT,
                HelpText = "Comment",
                RequiredBy = new object[] {"action", Action.UpdateMitigationInfo})]
            internal string _comment;
            /// <summary>
            /// Only the exact value true lets UploadAndScan create a missing profile. False and an
            /// unset 0 both lead to the "app_id could not be located" error.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(CREATE_PROFILE,
                HelpText = "True to create a new application profile",
                RequiredBy = new object[] {"action", Action.UploadAndScan})]
            internal TrueOrFalse _create_profile;
            /// <summary>
            /// Read only when CommonUploadAndScan looks a sandbox up by name and does not find it;
            /// a sandbox given by id is never created.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(CREATE_SANDBOX,
                HelpText = "True to create a new sandbox",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal TrueOrFalse _create_sandbox;
            /// <summary>
            /// Sent together with _custom_field_value by UpdateSandbox and UpdateApp.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_FIELD_NAME,
                HelpText = "Custom field name",
                RequiredBy = new object[] {"action", Action.UpdateSandbox},
                OptionalBy = new object[] {"action", Action.UpdateApp})]
            internal string _custom_field_name;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_FIELD_VALUE,
                HelpText = "Custom field value",
                RequiredBy = new object[] {"action", Action.UpdateSandbox},
                OptionalBy = new object[] {"action", Action.UpdateApp})]
            internal string _custom_field_value;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_FIVE,
                HelpText = "Custom five",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _custom_five;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_FOUR,
                HelpText = "Custom four",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _custom_four;
            /// <summary>
            /// Alternative key to _username for user actions. DeleteUser, GetUserInfo and
            /// UpdateUser pass both fields to the wrapper.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_ID,
                HelpText = "Custom ID",
                MutuallyExclusiveSet = "user_set",
                RequiredBy = new object[] {"action", Action.DeleteUser, Action.GetUserInfo,
                                                     Action.UpdateUser},
                OptionalBy = new object[] {"action", Action.GetUserList})]
            internal string _custom_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_ONE,
                HelpText = "Custom one",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _custom_one;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_THREE,
                HelpText = "Custom three",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _custom_three;
            [com.lanbenia.apiwrapper.cli.Parser.Option(CUSTOM_TWO,
                HelpText = "Custom two",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _custom_two;
            [com.lanbenia.apiwrapper.cli.Parser.Option(DEBUG,
                HelpText = "Turn on debug messages",
                ParseOnce = true)]
            internal bool _debug;
            [com.lanbenia.apiwrapper.cli.Parser.Option(DEPLOYMENT_TYPE,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal Deployment_Type _deployment_type;
            [com.lanbenia.apiwrapper.cli.Parser.Option(DESCRIPTION,
                HelpText = "Description",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _description;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ELEARNING_CURRICULUM,
                HelpText = "eLearning Curriculum",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _elearning_curriculum;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ELEARNING_MANAGER,
                HelpText = "eLearning Manager",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _elearning_manager;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ELEARNING_TRACK,
                HelpText = "eLearning Track",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _elearning_track;
            /// <summary>
            /// CreateUser requires it. SwitchUserToSAML overwrites it with the address read from
            /// the user's info before calling UpdateUser.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(EMAIL_ADDRESS,
                HelpText = "E-mail address",
                RequiredBy = new object[] {"action", Action.CreateUser},
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _email_address;
            /// <summary>
            /// EscapeIncludeExcludePattern turns it into an anchored regex. Module names that match
            /// it are dropped from the list SelectUploadAndScanModuleList builds, even when they
            /// also match --include.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(EXCLUDE,
                HelpText = "Case-sensitive comma-separated list of module name patterns that represent the names of modules that should not be scanned as top level modules. The '*' wildcard matches 0 or more characters. The '?' wildcard matches exactly 1 character.",
                MutuallyExclusiveSet = "exclude_set",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal string _exclude;
            /// <summary>
            /// Array option. UploadFile sends only element 0, and UploadFiles rewrites that slot
            /// for each file it walks, so after an upload-and-scan run _file[0] holds the last file
            /// handled.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.OptionArray(FILE,
                HelpText = @"Filepath or folderpath of the file or directory to upload. (If the last character is a backslash it needs to be escaped: \\)",
                InputPath = true,
                RequiredBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId,
                                                     Action.UploadFile})]
            internal string[] _file;
            [com.lanbenia.apiwrapper.cli.Parser.Option(FILE_ID,
                HelpText = "File ID",
                RequiredBy = new object[] {"action", Action.RemoveFile})]
            internal string _file_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(FIRST_NAME,
                HelpText = "First Name",
                RequiredBy = new object[] {"action", Action.CreateUser},
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _first_name;
            [com.lanbenia.apiwrapper.cli.Parser.Option(FLAW_ID,
                HelpText = "Flaw ID",
                RequiredBy = new object[] {"action", Action.GetCallStacks})]
            internal string _flaw_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(FLAW_ID_LIST,
                HelpText = "Comma-separated list of module flaw IDs",
                RequiredBy = new object[] {"action", Action.GetMitigationInfo, Action.UpdateMitigationInfo})]
            internal string _flaw_id_list;
            /// <summary>
            /// Defaults to xml and is mandatory for ThirdPartyReport.
            /// OptionsWithIncompatibleArguments checks the value against the chosen action, and
            /// PrintReport chooses the output conversion from it.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(FORMAT,
                CustomDefaultValue = Format.xml,
                DisplayEnumOptions = true,
                RequiredBy = new object[] {"action", Action.ThirdPartyReport},
                OptionalBy = new object[] {"~action", Action.ThirdPartyReport})]
            internal Format _format;
            [com.lanbenia.apiwrapper.cli.Parser.Option(FROM_DATE,
                HelpText = "From Date",
                OptionalBy = new object[] {"action", Action.Archer, Action.GenerateArcherReport})]
            internal string _from_date;
            [com.lanbenia.apiwrapper.cli.Parser.Option(HELP,
                HelpText = "Display this message",
                ParseOnce = true)]
            internal bool _help;
            /// <summary>
            /// Module names must match this pattern to be selected. If both include and exclude are
            /// given, a name matching both is left out.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(INCLUDE,
                HelpText = "Case-sensitive comma-separated list of module name patterns that represent the names of modules that should be scanned as top level modules. The '*' wildcard matches 0 or more characters. The '?' wildcard matches exactly 1 character.",
                MutuallyExclusiveSet = "include_set",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal string _include;
            /// <summary>
            /// Together with _only_latest and _report_changed_since, it is passed to GetAppBuilds.
            /// AllDetailedReports therefore uses all three to decide which builds get reports.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(INCLUDE_IN_PROGRESS,
                HelpText = "True to include build data for builds with unpublished scan reports",
                OptionalBy = new object[] {"action", Action.AllDetailedReports, Action.GetAppBuilds})]
            internal TrueOrFalse _include_in_progress;
            [com.lanbenia.apiwrapper.cli.Parser.Option(INCLUDE_USER_INFO,
                HelpText = "True to include permission information for the current user",
                OptionalBy = new object[] {"action", Action.GetAppList})]
            internal TrueOrFalse _include_user_info;
            [com.lanbenia.apiwrapper.cli.Parser.Option(INDUSTRY,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal Industry _industry;
            /// <summary>
            /// When set, Parse hands control to ParseCsvFile and the command line's own action is
            /// not dispatched. Each data row is then parsed into the same Options object.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(INPUT_FILEPATH,
                HelpText = "The filepath of the csv file from which to read additional command-line arguments",
                InputPath = true,
                ParseOnce = true,
                OverridesRules = true,
                OptionalBy = new object[] {"~action", Action.GetAppList, Action.GetPolicyList, Action.GetVendorList,
                                                      Action.GetAppBuilds, Action.GetCurriculumList, Action.GetTeamList,
                                                      Action.GetTrackList, Action.GetUserList})]
            internal string _input_filepath;
            [com.lanbenia.apiwrapper.cli.Parser.Option(IS_ELEARNING_MANAGER,
                HelpText = "True if eLearning manager",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal TrueOrFalse _is_elearning_manager;
            [com.lanbenia.apiwrapper.cli.Parser.Option(IS_SAML_USER,
                HelpText = "True if SAML user",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal TrueOrFalse _is_saml_user;
            [com.lanbenia.apiwrapper.cli.Parser.Option(KEEP_ELEARNING_ACTIVE,
                HelpText = "True to keep eLearning Active",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal TrueOrFalse _keep_elearning_active;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LAST_NAME,
                HelpText = "Last Name",
                RequiredBy = new object[] {"action", Action.CreateUser},
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _last_name;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LAUNCH_DATE,
                HelpText = "Launch date",
                OptionalBy = new object[] {"action", Action.CreateBuild, Action.UpdateBuild})]
            internal string _launch_date;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LIFECYCLE_STAGE,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateBuild, Action.UpdateBuild})]
            internal Lifecycle_Stage _lifecycle_stage;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LIFECYCLE_STAGE_ID,
                HelpText = "Lifecycle stage id",
                OptionalBy = new object[] {"action", Action.CreateBuild})]
            internal string _lifecycle_stage_id;
            /// <summary>
            /// Opened by CreateLogWriter in append mode. Each run adds a dashed header block
            /// followed by its timestamped messages.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(LOG_FILEPATH,
                HelpText = "The filepath of the file where informational and error messages will be logged. If the file already exists new data will be appended.",
                OutputPath = true,
                ParseOnce = true,
                OptionalBy = new object[] {"action"})]
            internal string _log_filepath;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LOGIN_ACCOUNT_TYPE,
                HelpText = "Login Account Type",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _login_account_type;
            [com.lanbenia.apiwrapper.cli.Parser.Option(LOGIN_ENABLED,
                HelpText = "True if Login is enabled.",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal TrueOrFalse _login_enabled;
            [com.lanbenia.apiwrapper.cli.Parser.Option(MEMBERS,
                HelpText = "Members",
                OptionalBy = new object[] {"action", Action.CreateTeam, Action.UpdateTeam})]
            internal string _members;
            /// <summary>
            /// Sent as the lower-case member name, since this enum has no attribute texts.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(MITIGATION_ACTION,
                DisplayEnumOptions = true,
                RequiredBy = new object[] {"action", Action.UpdateMitigationInfo})]
            internal Mitigation_Action _mitigation_action;
            /// <summary>
            /// BeginScan sends it as given. CreateBuildUploadAndScan overwrites it with the ids
            /// SelectUploadAndScanModuleList picks, or with null when no filter was given or
            /// nothing matched.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(MODULES,
                HelpText = "Comma-separated list of module IDs",
                MutuallyExclusiveSet = "modules_set",
                RequiredBy = new object[] {"action", Action.BeginScan})]
            internal string _modules;
            [com.lanbenia.apiwrapper.cli.Parser.Option(NEW_CUSTOM_ID,
                HelpText = "New Custom ID",
                OptionalBy = new object[] {"action", Action.UpdateUser})]
            internal string _new_custom_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ONLY_LATEST,
                HelpText = "False to include build data for previous builds with published scan reports",
                OptionalBy = new object[] {"action", Action.AllDetailedReports, Action.GetAppBuilds})]
            internal TrueOrFalse _only_latest;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ORIGIN,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal Origin _origin;
            /// <summary>
            /// Destination for single-report output. PrintReport uses it only when no alternative
            /// path is passed; XML or CSV text with no path goes to the console, while a PDF with
            /// no path is an error.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(OUTPUT_FILEPATH,
                HelpText = "Output filepath",
                RequiredBy = new object[] {"action", Action.DetailedReport, Action.SummaryReport,
                                                     Action.ThirdPartyReport, Action.SharedReport},
                OutputPath = true)]
            internal string _output_filepath;
            /// <summary>
            /// AllDetailedReports resolves it to a full path, creates the folder if needed and
            /// writes one file per build there.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(OUTPUT_FOLDERPATH,
                HelpText = @"Output folderpath. (If the last character is a backslash it needs to be escaped: \\)",
                RequiredBy = new object[] {"action", Action.AllDetailedReports},
                OutputPath = true)]
            internal string _output_folderpath;
            /// <summary>
            /// Used with _replacement in UploadFiles. Both must be set for renaming, and a file
            /// name the pattern does not match keeps its name.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(PATTERN,
                HelpText = "Case-sensitive filename pattern that represents the names of uploaded files that should be saved with a different name. The '*' wildcard matches 0 or more characters. The '?' wildcard matches exactly 1 character. Each wildcard corresponds to a numbered group that can be referenced in the replacement pattern.",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal string _pattern;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PERIOD,
                HelpText = "Period",
                OptionalBy = new object[] {"action", Action.Archer, Action.GenerateArcherReport})]
            internal string _period;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PHONE,
                HelpText = "Phone",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _phone;
            /// <summary>
            /// Proxy settings are applied only when this host is given; --pport and the proxy
            /// credentials are ignored otherwise.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(PHOST,
                HelpText = "Proxy host",
                ParseOnce = true,
                OptionalBy = new object[] {"action"})]
            internal string _phost;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PLATFORM,
                DisplayEnumOptions = true,
                OptionalBy = new object[] {"action", Action.CreateBuild})]
            internal Platform _platform;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PLATFORM_ID,
                HelpText = "Platform id",
                OptionalBy = new object[] {"action", Action.CreateBuild})]
            internal string _platform_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(POLICY,
                HelpText = "Policy",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _policy;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PPASSWORD,
                HelpText = "Proxy password",
                MutuallyExclusiveSet = "ppassword_set",
                ParseOnce = true,
                OptionalBy = new object[] {"action"})]
            internal string _ppassword;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PPORT,
                HelpText = "Proxy port",
                ParseOnce = true,
                OptionalBy = new object[] {"action"})]
            internal string _pport;
            [com.lanbenia.apiwrapper.cli.Parser.Option(PUSER,
                HelpText = "Proxy user",
                MutuallyExclusiveSet = "puser_set",
                ParseOnce = true,
                OptionalBy = new object[] {"action"})]
            internal string _puser;
            [com.lanbenia.apiwrapper.cli.Parser.Option(REPLACEMENT,
                HelpText = "A replacement pattern that references groups captured by the filename pattern. For example, if the filename pattern is '*-*-SNAPSHOT.war' and the replacement pattern '$1-master-SNAPSHOT.war', an uploaded file named 'app-branch-SNAPSHOT.war' would be saved as 'app-master-SNAPSHOT.war'",
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal string _replacement;
            [com.lanbenia.apiwrapper.cli.Parser.Option(REPORT_CHANGED_SINCE,
                HelpText = "Build data is included only for builds with scan reports that have been published or scan reports that have changed since the specified date.",
                OptionalBy = new object[] {"action", Action.AllDetailedReports, Action.GetAppBuilds})]
            internal string _report_changed_since;
            [com.lanbenia.apiwrapper.cli.Parser.Option(REQUIRES_TOKEN,
                HelpText = "True if the user requires token",
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal TrueOrFalse _requires_token;
            [com.lanbenia.apiwrapper.cli.Parser.Option(ROLES,
                HelpText = "Comma-delimited list. Case-sensitive. You can filter on theses human user roles: Administrator, Creator, Executive, Mitigation Approver, Policy Administrator, Reviewer, Security Lead, Submitter, Security Insights, eLearning.",
                RequiredBy = new object[] {"action", Action.CreateUser},
                OptionalBy = new object[] {"action", Action.GetUserList, Action.UpdateUser})]
            internal string _roles;
            /// <summary>
            /// Shares sandbox_set with --sandboxname. CommonUploadAndScan fills in whichever of the
            /// two is missing from the sandbox list.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(SANDBOX_ID,
                HelpText = "Sandbox ID",
                MutuallyExclusiveSet = "sandbox_set",
                RequiredBy = new object[] {"action", Action.UpdateSandbox},
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId,
                                                     Action.BeginPreScan, Action.BeginScan,
                                                     Action.CreateBuild, Action.DeleteBuild, Action.GetBuildInfo,
                                                     Action.GetBuildList, Action.GetFileList,
                                                     Action.GetPreScanResults, Action.RemoveFile,
                                                     Action.UpdateBuild, Action.UploadFile})]
            internal string _sandbox_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(SANDBOX_NAME,
                HelpText = "The name of the sandbox",
                MutuallyExclusiveSet = "sandbox_set",
                RequiredBy = new object[] {"action", Action.CreateSandbox},
                OptionalBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId})]
            internal string _sandbox_name;
            [com.lanbenia.apiwrapper.cli.Parser.Option(SAVE_AS,
                HelpText = "New filename for the uploaded file.",
                OptionalBy = new object[] {"action", Action.UploadFile})]
            internal string _save_as;
            /// <summary>
            /// The three module-selection flags share modules_set with --modules.
            /// CreateBuildUploadAndScan recomputes all three after the pre-scan, replacing any
            /// values given on the command line.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(SCAN_ALL_TOP_LEVEL_MODULES,
                HelpText = "True if you want to ensure that the scan completes even though there are non-fatal errors, such as unsupported frameworks.",
                MutuallyExclusiveSet = "modules_set",
                RequiredBy = new object[] {"action", Action.BeginScan})]
            internal TrueOrFalse _scan_all_top_level_modules;
            [com.lanbenia.apiwrapper.cli.Parser.Option(SCAN_SELECTED_MODULES,
                HelpText = "True if you want to select all modules which are currently selected.",
                MutuallyExclusiveSet = "modules_set",
                OptionalBy = new object[] {"action", Action.UploadAndScan},
                RequiredBy = new object[] {"action", Action.BeginScan})]
            internal TrueOrFalse _scan_selected_modules;
            [com.lanbenia.apiwrapper.cli.Parser.Option(SCAN_PREVIOUSLY_SELECTED_MODULES,
                HelpText = "True if you want to select all modules which were previously selected.",
                MutuallyExclusiveSet = "modules_set",
                RequiredBy = new object[] {"action", Action.BeginScan})]
            internal TrueOrFalse _scan_previously_selected_modules;
            /// <summary>
            /// Passed to BeginPreScan as converted text; when absent it converts to null.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(SCAN_ALL_NONFATAL_TOP_LEVEL_MODULES,
                HelpText = "If true and the application has more than one module, and at least one of the top modules does not have any fatal errors, it starts the prescan for those modules.",
                OptionalBy = new object[] {"action", Action.BeginPreScan})]
            internal TrueOrFalse _scan_all_nonfatal_top_level_modules;
            [com.lanbenia.apiwrapper.cli.Parser.Option(SCAN_TYPE,
                HelpText = "Scan Type",
                OptionalBy = new object[] {"action", Action.Archer, Action.GenerateArcherReport, Action.GenerateFlawReport})]
            internal string _scan_type;
            /// <summary>
            /// Required for SharedReport, optional for GetSharedReportInfo; both send it with
            /// _app_id.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(SHARED_REPORT_ID,
                HelpText = "Shared report id",
                RequiredBy = new object[] {"action", Action.SharedReport},
                OptionalBy = new object[] {"action", Action.GetSharedReportInfo})]
            internal string _shared_report_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(TAGS,
                HelpText = "Tags",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp})]
            internal string _tags;
            [com.lanbenia.apiwrapper.cli.Parser.Option(TEAM_ID,
                HelpText = "Team ID",
                RequiredBy = new object[] {"action", Action.DeleteTeam, Action.UpdateTeam})]
            internal string _team_id;
            [com.lanbenia.apiwrapper.cli.Parser.Option(TEAM_NAME,
                HelpText = "Team Name",
                RequiredBy = new object[] {"action", Action.CreateTeam},
                OptionalBy = new object[] {"action", Action.UpdateTeam})]
            internal string _team_name;
            [com.lanbenia.apiwrapper.cli.Parser.Option(TEAMS,
                HelpText = "Comma-separated list of team names. Case-sensitive",
                OptionalBy = new object[] {"action", Action.CreateApp, Action.UpdateApp, Action.CreateUser,
                                                     Action.GetUserList, Action.UpdateUser})]
            internal string _teams;
            [com.lanbenia.apiwrapper.cli.Parser.Option(TO_DATE,
                HelpText = "To date",
                OptionalBy = new object[] {"action", Action.Archer, Action.GenerateArcherReport})]
            internal string _to_date;
            /// <summary>
            /// Identifies a previously generated report for the two download actions; each sends
            /// only this value.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(TOKEN,
                HelpText = "Token associated with the archer report",
                OptionalBy = new object[] {"action", Action.DownloadArcherReport, Action.DownloadFlawReport})]
            internal string _token;
            [com.lanbenia.apiwrapper.cli.Parser.Option(USERNAME,
                HelpText = "User name",
                MutuallyExclusiveSet = "user_set",
                RequiredBy = new object[] {"action", Action.DeleteUser, Action.GetUserInfo, Action.UpdateUser})]
            internal string _username;
            [com.lanbenia.apiwrapper.cli.Parser.Option(VENDOR_ID,
                HelpText = "Vendor ID",
                OptionalBy = new object[] {"action", Action.CreateApp})]
            internal string _vendor_id;
            /// <summary>
            /// In the upload-and-scan flows, the literal "timestamp" in any letter case is replaced
            /// by the local time before the build is created.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(VERSION,
                HelpText = "The name or version number of the new or updated build",
                RequiredBy = new object[] {"action", Action.UploadAndScan, Action.UploadAndScanByAppId,
                                                     Action.CreateBuild},
                OptionalBy = new object[] {"action", Action.UpdateBuild})]
            internal string _version;
            /// <summary>
            /// A non-empty --vid switches SetUpCredentials to id-and-key credentials. The user
            /// name, password and the first two api options are then not read.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(VID,
                HelpText = "Lanbenia API ID",
                MutuallyExclusiveSet = "ssoid_set1, ssoid_set2",
                MutuallyInclusiveSet = "sso_set",
                ParseOnce = true)]
            internal string _vid;
            [com.lanbenia.apiwrapper.cli.Parser.Option(VKEY,
                HelpText = "Lanbenia API key",
                MutuallyExclusiveSet = "ssokey_set1, ssokey_set2",
                MutuallyInclusiveSet = "sso_set",
                ParseOnce = true)]
            internal string _vkey;
            /// <summary>
            /// SetUpCredentials reads it only when --vid is empty, and falls back to the decoded
            /// --api2 when it is empty too.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(VPASSWORD,
                HelpText = "Lanbenia password",
                MutuallyExclusiveSet = "vpassword_set, ssoid_set2, ssokey_set2",
                Required = true,
                ParseOnce = true)]
            internal string _vpassword;
            /// <summary>
            /// Read only when --vid is empty; an empty value falls back to the decoded --api1.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(VUSER,
                HelpText = "Lanbenia user name",
                MutuallyExclusiveSet = "vuser_set, ssoid_set1, ssokey_set1",
                Required = true,
                ParseOnce = true)]
            internal string _vuser;
            /// <summary>
            /// Sent by CreateApp only; unset converts to null.
            /// </summary>
            [com.lanbenia.apiwrapper.cli.Parser.Option(WEB_APPLICATION,
                HelpText = "True if the application is a web application.",
                OptionalBy = new object[] {"action", Action.CreateApp})]
            internal TrueOrFalse _web_application;

            /// <summary>
            /// Heading for the parser's output: the version string plus a newline, or an empty
            /// string when GetVersionString yields nothing, so no blank line appears.
            /// </summary>
            internal override string CreateHeading()
            {
                string assemblyInfo = LanneRelommand.GetVersionString();

                if (String.IsNullOrEmpty(assemblyInfo))
                {
                    return String.Empty;
                }
                else
                {
                    return assemblyInfo + Environment.NewLine;
                }
            }

            /// <summary>
            /// Returns the names of options whose values conflict with the chosen action. Only
            /// FORMAT is ever added.
            /// </summary>
            internal override System.Collections.Generic.IList<string> OptionsWithIncompatibleArguments()
            {
                IList<String> optionsWithIncompatibleArguments = new List<String>();

                // With no action parsed there is nothing to check against, and the list stays
                // empty.
                if (_action != 0)
                {
                    switch (_action)
                    {
                        // These three report actions have both a text and a PDF variant in
                        // SwitchOptions, so every format passes this check.
                        case Action.DetailedReport:
                        case Action.SummaryReport:
                        case Action.SharedReport:
                            break;
                        // AllDetailedReports writes either PDF bytes or raw XML per build, so csv
                        // and text are flagged.
                        case Action.AllDetailedReports:
                            if (!(_format.Equals(Format.pdf) ||
                                  _format.Equals(Format.xml)))
                            {
                                optionsWithIncompatibleArguments.Add(FORMAT);
                            }
                            break;
                        // ThirdPartyReport runs only ThirdPartyReportPdf, so any other format,
                        // including the xml default, is flagged.
                        case Action.ThirdPartyReport:
                            if (!_format.Equals(Format.pdf))
                            {
                                optionsWithIncompatibleArguments.Add(FORMAT);
                            }
                            break;
                        // All other actions return XML text, so pdf is flagged. xml, csv and text
                        // pass here and are handled later by PrintReport.
                        default:
                            if (_format.Equals(Format.pdf))
                            {
                                optionsWithIncompatibleArguments.Add(FORMAT);
                            }
                            break;
                    }
                }

                return optionsWithIncompatibleArguments;
            }
        }

        /// <summary>
        /// Builds a version line from the executing assembly: its file description, then " v" and
        /// the assembly version, then " c" and the local build time from the executable's header. A
        /// part that cannot be read stays empty. When the description is empty, the other two parts
        /// are skipped and the result is an empty string.
        /// </summary>
        private static string GetVersionString()
        {
            String version = null;
            String dateTimeFormat = "yyyyMMddHHmm";
            String files = String.Empty;
            String numbers = String.Empty;
            String compile = String.Empty;

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                files = FileVersionInfo.GetVersionInfo(assembly.Location).
                    FileDescription;
                // A description made of a single space counts as absent, which also suppresses the
                // version and time parts.
                files = (!" ".Equals(files) ? files : String.Empty);

                if (!String.IsNullOrEmpty(files))
                {
                    // Get the assembly version.
                    try
                    {
                        numbers = assembly.GetName().Version.ToString();
                        numbers = ("0.0.0.0".Equals(numbers) ?
                            String.Empty : String.Format(" v{0}", numbers));
                    }
                    catch { }

                    // Get the compile date.
                    try
                    {
                        // Get the linker timestamp of the executable of this
                        // application.
                        byte[] binary = new byte[2048];
                        // Only the first 2048 bytes are read. If the header offset read below
                        // points past that range, BitConverter throws and the catch leaves the
                        // time part empty.
                        using (Stream binaryStream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                        {
                          binaryStream.Read(binary, 0, 2048);
                        }
                        // Offset 60 (0x3C) of a PE file holds the position of the PE signature.
                        // The timestamp follows 8 bytes later, after the 4-byte signature and the
                        // 2-byte machine and section-count fields, and counts seconds since the
                        // Unix epoch.
                        int pe = BitConverter.ToInt32(binary, 60);
                        int linker = BitConverter.ToInt32(binary, pe + 8);

                        // Convert the linker timestamp to a DateTime in
                        // SimpleDateFormat format ("yyyyMMddHHmm").
                        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);
                        time = time.AddSeconds(linker);
                        // The UTC offset for that instant is added, using only its Hours
                        // component, to give local time.
                        time = time.
                            AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(time).Hours);
    
                        compile = time.ToString(dateTimeFormat);
                        compile = (!String.IsNullOrEmpty(compile) ?
                            String.Format(" c{0}", compile) : String.Empty);
                    }
                    catch { }
                }
            }
            catch{}

            // The parts are concatenated in order, and each missing part contributes an empty
            // string.
            version = String.Format("{0}{1}{2}", files, numbers, compile);

            return ((String.IsNullOrEmpty(version) ? String.Empty : version));
        }

        /// <summary>
        /// ThrowExceptions is not called, so Parse prints failures to the error stream instead of
        /// propagating them out of Main.
        /// </summary>
        public static void Main(String[] args)
        {
            LanbeniaParser parser = new LanbeniaParser();
            parser.Parse(args);
        }

        /// <summary>
        /// Runs parsed options. Parse and the setters lock on the instance, so one instance runs
        /// one command or CSV batch at a time. The writers, poll interval and throw flag in force
        /// when Parse starts apply to the whole run.
        /// </summary>
        public class LanbeniaParser
        {
            /// <summary>
            /// Output and errors default to the process console streams. A null writer passed to a
            /// setter silences that stream, since ConsoleWriteLine skips null writers.
            /// </summary>
            private System.IO.TextWriter outputWriter = Console.Out;
            private System.IO.TextWriter errorWriter = Console.Error;
            /// <summary>
            /// Opened by CreateLogWriter only when --logfilepath is given, and closed in Parse's
            /// finally block; while it is null, LogWriteLine writes nothing.
            /// </summary>
            private System.IO.StreamWriter logWriter = null;

            /// <summary>
            /// Minutes TryGetBuildInfoXML sleeps between build status requests.
            /// </summary>
            private short pollInterval = 2;  // 2 minutes is the minimum poll interval
            /// <summary>
            /// While false, every ThrowException overload does nothing, and failures surface only
            /// through ErrorWriteLine and null returns.
            /// </summary>
            private bool canThrowExceptions = false;
            /// <summary>
            /// Every single-action method has this shape. It builds a configured wrapper, passes
            /// option fields (enums through APICallText.ToString), then lets
            /// PrintResultAndReturnIfValid print the response if asked. The response is returned,
            /// or null when it carries error elements.
            /// </summary>
            private String BeginPreScan(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Unset _auto_scan and _scan_all_nonfatal_top_level_modules convert to null here.
                // In upload-and-scan, _auto_scan has been set to true beforehand unless a module
                // filter was given.
                String result = wrapper.BeginPreScan(
                    options._app_id,
                    options._sandbox_id,
                    APICallText.ToString(options._auto_scan),
                    APICallText.ToString(options._scan_all_nonfatal_top_level_modules));

                // IsValidXML runs before PrintResultAndReturnIfValid, so an error response has its
                // messages written to the error stream even when printReport is false.
                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String BeginScan(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Sends the module list and three selection flags as text. After the
                // upload-and-scan recomputation, exactly one of the list and the flags selects
                // modules, and the unused flags send "false".
                String result = wrapper.BeginScan(
                    options._app_id,
                    options._modules,
                    APICallText.ToString(options._scan_all_top_level_modules),
                    APICallText.ToString(options._scan_selected_modules),
                    APICallText.ToString(options._scan_previously_selected_modules),
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String CreateApp(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Criticality always converts to text because its enum starts at 0. Origin,
                // industry, type, deployment type and web-application convert to null when absent.
                String result = wrapper.CreateApp(
                    options._app_name,
                    options._description,
                    options._vendor_id,
                    APICallText.ToString(options._business_criticality),
                    options._policy,
                    options._business_unit,
                    options._business_owner,
                    options._business_owner_email,
                    options._teams,
                    APICallText.ToString(options._origin),
                    APICallText.ToString(options._industry),
                    APICallText.ToString(options._app_type),
                    APICallText.ToString(options._deployment_type),
                    APICallText.ToString(options._web_application),
                    options._archer_app_name,
                    options._tags);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String CreateBuild(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Platform and lifecycle stage are sent both as converted enum text and as the
                // separate id strings, each possibly null.
                String result = wrapper.CreateBuild(
                    options._app_id,
                    options._version,
                    APICallText.ToString(options._platform),
                    options._platform_id,
                    APICallText.ToString(options._lifecycle_stage),
                    options._lifecycle_stage_id,
                    options._launch_date,
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DeleteApp(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Sends only the application id.
                String result = wrapper.DeleteApp(options._app_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DeleteBuild(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Only the application and optional sandbox are sent; no build id is passed.
                String result = wrapper.DeleteBuild(options._app_id, options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetAppInfo(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                String result = wrapper.GetAppInfo(options._app_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetAppList(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // UploadAndScan, UploadAndScanByAppId and PassFail also call this with printReport
                // false and search the app elements of the result. An unset _include_user_info
                // converts to null.
                String result = wrapper.GetAppList(APICallText.ToString(options._include_user_info));

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetBuildInfo(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // PassFail calls this before any build id is known, with _build_id possibly null,
                // and reads build_id from the response. TryGetBuildInfoXML calls it after
                // _build_id has been set.
                String result = wrapper.GetBuildInfo(
                    options._app_id,
                    options._build_id,
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetBuildList(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                String result = wrapper.GetBuildList(options._app_id, options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetFileList(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Sends application, build and sandbox ids; build and sandbox may be null.
                String result = wrapper.GetFileList(
                    options._app_id,
                    options._build_id,
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetPolicyList(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                String result = wrapper.GetPolicyList();

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetPreScanResults(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // CreateBuildUploadAndScan reads module elements with id, name, status and
                // has_fatal_errors attributes from this response.
                String result = wrapper.GetPreScanResults(
                    options._app_id,
                    options._build_id,
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetVendorList(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                String result = wrapper.GetVendorList();

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String RemoveFile(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Sends application, file and optional sandbox ids; the file id comes only from
                // --fileid.
                String result = wrapper.RemoveFile(options._app_id, options._file_id, options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateApp(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Unlike CreateApp, no vendor or web-application value is sent, but the custom
                // field name and value pair is.
                String result = wrapper.UpdateApp(
                    options._app_id,
                    options._app_name,
                    options._description,
                    APICallText.ToString(options._business_criticality),
                    options._policy,
                    options._business_unit,
                    options._business_owner,
                    options._business_owner_email,
                    options._teams,
                    APICallText.ToString(options._origin),
                    APICallText.ToString(options._industry),
                    APICallText.ToString(options._app_type),
                    APICallText.ToString(options._deployment_type),
                    options._archer_app_name,
                    options._tags,
                    options._custom_field_name,
                    options._custom_field_value);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateBuild(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Lifecycle stage goes out as converted text only; the stage id that CreateBuild
                // sends has no counterpart here.
                String result = wrapper.UpdateBuild(
                    options._app_id,
                    options._build_id,
                    options._version,
                    APICallText.ToString(options._lifecycle_stage),
                    options._launch_date,
                    options._sandbox_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UploadFile(Options options, bool printReport)
            {
                UploadAPIWrapper wrapper = GetUploadAPIWrapper(options);

                // Only the first entry of _file is sent; UploadFiles calls this once per file
                // after writing the path into that entry. The wrapper comes from
                // GetUploadAPIWrapper with the upload progress handlers attached.
                String result = wrapper.UploadFileAsync(
                    options._app_id, options._file[0], options._sandbox_id,
                    options._save_as);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String CreateSandbox(Options options, bool printReport)
            {
                SandboxAPIWrapper wrapper = GetSandboxAPIWrapper(options);

                // CommonUploadAndScan reads sandbox_id from the sandbox element of this response.
                String result = wrapper.CreateSandbox(
                    options._app_id,
                    options._sandbox_name);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String PromoteSandbox(Options options, bool printReport)
            {
                SandboxAPIWrapper wrapper = GetSandboxAPIWrapper(options);

                // Sends only the build id.
                String result = wrapper.PromoteSandbox(
                    options._build_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetSandboxList(Options options, bool printReport)
            {
                SandboxAPIWrapper wrapper = GetSandboxAPIWrapper(options);

                // CommonUploadAndScan searches the sandbox elements of this response by id or by
                // name.
                String result = wrapper.GetSandboxList(
                    options._app_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateSandbox(Options options, bool printReport)
            {
                SandboxAPIWrapper wrapper = GetSandboxAPIWrapper(options);

                // Sends the sandbox id with one custom field name and value pair.
                String result = wrapper.UpdateSandbox(
                    options._sandbox_id,
                    options._custom_field_name,
                    options._custom_field_value);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DetailedReport(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                // PassFail reads the attributes of the root detailedreport element from this
                // response.
                String result = wrapper.DetailedReport(options._build_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            /// <summary>
            /// PDF responses are bytes and are not checked by IsValidXML. PrintReport(byte[])
            /// writes them only when the format is pdf and an output path exists.
            /// </summary>
            private byte[] DetailedReportPdf(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                byte[] result = wrapper.DetailedReportPdf(options._build_id);

                if (printReport)
                {
                    PrintReport(result, options);
                }

                return result;
            }

            private String GetAppBuilds(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                // AllDetailedReports selects ready builds from this response.
                String result = wrapper.GetAppBuilds(
                    options._report_changed_since,
                    APICallText.ToString(options._only_latest),
                    APICallText.ToString(options._include_in_progress));

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetCallStacks(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                // Sends the build and flaw ids.
                String result = wrapper.GetCallStacks(options._build_id, options._flaw_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String SummaryReport(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                String result = wrapper.SummaryReport(options._build_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            /// <summary>
            /// Same flow as DetailedReportPdf for the summary report.
            /// </summary>
            private byte[] SummaryReportPdf(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                byte[] result = wrapper.SummaryReportPdf(options._build_id);

                if (printReport)
                {
                    PrintReport(result, options);
                }

                return result;
            }

            /// <summary>
            /// The only ThirdPartyReport implementation; OptionsWithIncompatibleArguments flags
            /// every format but pdf for this action.
            /// </summary>
            private byte[] ThirdPartyReportPdf(Options options, bool printReport)
            {
                ResultsAPIWrapper wrapper = GetResultsAPIWrapper(options);

                byte[] result = wrapper.ThirdPartyReportPdf(options._build_id);

                if (printReport)
                {
                    PrintReport(result, options);
                }

                return result;
            }

            private String CreateTeam(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // Team name comes before members here, while UpdateTeam sends members first, then
                // team id and name.
                String result = wrapper.CreateTeam(options._team_name, options._members);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String CreateUser(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // CreateUser requires first and last name, e-mail and roles, and teams is
                // optional.
                String result = wrapper.CreateUser(
                    options._first_name,
                    options._last_name,
                    options._email_address,
                    options._roles,
                    options._teams);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DeleteTeam(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                String result = wrapper.DeleteTeam(options._team_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DeleteUser(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // Both user name and custom id are passed, either possibly null.
                String result = wrapper.DeleteUser(options._username, options._custom_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetCurriculumList(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                String result = wrapper.GetCurriculumList();

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetTeamList(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                String result = wrapper.GetTeamList();

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetTrackList(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                String result = wrapper.GetTrackList();

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetUserInfo(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // SwitchUserToSAML reads the login_account element from this response.
                String result = wrapper.GetUserInfo(options._username, options._custom_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetUserList(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // SwitchToSaml calls this with the user filters and reads users elements that
                // carry a usernames attribute. The TrueOrFalse filters convert to null when
                // absent.
                String result = wrapper.GetUserList(
                    options._first_name,
                    options._last_name,
                    options._custom_id,
                    options._email_address,
                    options._login_account_type,
                    options._phone,
                    options._teams,
                    options._roles,
                    APICallText.ToString(options._is_saml_user),
                    APICallText.ToString(options._login_enabled),
                    APICallText.ToString(options._requires_token),
                    APICallText.ToString(options._is_elearning_manager),
                    options._elearning_manager,
                    options._elearning_track,
                    options._elearning_curriculum,
                    APICallText.ToString(options._keep_elearning_active),
                    options._custom_one,
                    options._custom_two,
                    options._custom_three,
                    options._custom_four,
                    options._custom_five);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateTeam(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // Argument order is members, team id, team name, unlike CreateTeam's
                // name-then-members order.
                String result = wrapper.UpdateTeam(options._members, options._team_id, options._team_name);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateUser(Options options, bool printReport)
            {
                AdminAPIWrapper wrapper = GetAdminAPIWrapper(options);

                // Every user field in options is sent. SwitchUserToSAML relies on this after
                // setting _email_address and _is_saml_user.
                String result = wrapper.UpdateUser(
                    options._username,
                    options._custom_id,
                    options._first_name,
                    options._last_name,
                    options._email_address,
                    options._new_custom_id,
                    options._login_account_type,
                    options._phone,
                    options._teams,
                    options._roles,
                    APICallText.ToString(options._is_saml_user),
                    APICallText.ToString(options._login_enabled),
                    APICallText.ToString(options._requires_token),
                    APICallText.ToString(options._is_elearning_manager),
                    options._elearning_manager,
                    options._elearning_track,
                    options._elearning_curriculum,
                    APICallText.ToString(options._keep_elearning_active),
                    options._custom_one,
                    options._custom_two,
                    options._custom_three,
                    options._custom_four,
                    options._custom_five);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String Archer(Options options, bool printReport)
            {
                ArcherAPIWrapper wrapper = GetArcherAPIWrapper(options);

                // Both report requests in this pair take the same five values: application,
                // period, from and to dates, and scan type.
                String result = wrapper.Archer(
                    options._app_id,
                    options._period,
                    options._from_date,
                    options._to_date,
                    options._scan_type);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GenerateArcherReport(Options options, bool printReport)
            {
                ArcherAPIWrapper wrapper = GetArcherAPIWrapper(options);

                String result = wrapper.GenerateArcherReport(
                    options._app_id,
                    options._period,
                    options._from_date,
                    options._to_date,
                    options._scan_type);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DownloadArcherReport(Options options, bool printReport)
            {
                ArcherAPIWrapper wrapper = GetArcherAPIWrapper(options);

                // Sends only the token of a report generated earlier.
                String result = wrapper.DownloadArcherReport(options._token);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GenerateFlawReport(Options options, bool printReport)
            {
                ArcherAPIWrapper wrapper = GetArcherAPIWrapper(options);

                // Sends the application id list and scan type.
                String result = wrapper.GenerateFlawReport(
                    options._app_id_list,
                    options._scan_type);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String DownloadFlawReport(Options options, bool printReport)
            {
                ArcherAPIWrapper wrapper = GetArcherAPIWrapper(options);

                String result = wrapper.DownloadFlawReport(options._token);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetMitigationInfo(Options options, bool printReport)
            {
                MitigationAPIWrapper wrapper = GetMitigationAPIWrapper(options);

                // Sends the build id and the comma-separated flaw id list.
                String result = wrapper.GetMitigationInfo(
                    options._build_id,
                    options._flaw_id_list);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String UpdateMitigationInfo(Options options, bool printReport)
            {
                MitigationAPIWrapper wrapper = GetMitigationAPIWrapper(options);

                // The mitigation action goes out as its lower-case member name.
                String result = wrapper.UpdateMitigationInfo(
                    options._build_id,
                    APICallText.ToString(options._mitigation_action),
                    options._comment,
                    options._flaw_id_list);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetSharedReportInfo(Options options, bool printReport)
            {
                VastAPIWrapper wrapper = GetVastAPIWrapper(options);

                // Sends the application id and shared report id.
                String result = wrapper.GetSharedReportInfo(
                    options._app_id,
                    options._shared_report_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String GetSharedReportList(Options options, bool printReport)
            {
                VastAPIWrapper wrapper = GetVastAPIWrapper(options);

                String result = wrapper.GetSharedReportList(
                    options._app_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private String SharedReport(Options options, bool printReport)
            {
                VastAPIWrapper wrapper = GetVastAPIWrapper(options);

                // Text variant; SwitchOptions takes it for every format except pdf.
                String result = wrapper.SharedReport(options._app_id,
                    options._shared_report_id);

                return PrintResultAndReturnIfValid(result, options,
                    IsValidXML(result, options), printReport);
            }

            private byte[] SharedReportPdf(Options options, bool printReport)
            {
                VastAPIWrapper wrapper = GetVastAPIWrapper(options);

                byte[] result = wrapper.SharedReportPdf(options._app_id,
                    options._shared_report_id);

                if (printReport)
                {
                    PrintReport(result, options);
                }

                return result;
            }

            /// <summary>
            /// Writes the detailed report of every ready build in the GetAppBuilds result into the
            /// output folder, one file per build. Nothing is written when no build qualifies.
            /// </summary>
            private void AllDetailedReports(Options options)
            {
                String result = GetAppBuilds(options, false);

                if (result != null)
                {
                    // Only builds with results_ready='true' under application elements with
                    // cots='false' are selected. local-name() lets the path match whatever
                    // namespace the response declares.
                    XmlNodeList xmlBuildNodes = GetXmlNodeList(result,
                        "/*/*[local-name()='application'][@cots='false']/*[local-name()='build'][@results_ready='true']");

                    if (xmlBuildNodes.Count > 0)
                    {
                        // One results wrapper serves every report in the loop.
                        ResultsAPIWrapper resultsWrapper = GetResultsAPIWrapper(options);

                        // A relative folder is resolved against the current directory before it is
                        // created.
                        string outputFolderPath = Path.GetFullPath(options._output_folderpath);

                        if (!Directory.Exists(outputFolderPath))
                        {
                            Directory.CreateDirectory(outputFolderPath);
                        }

                        String appId, buildId;
                        string outputFilePath;
                        foreach (XmlNode xmlBuildNode in xmlBuildNodes)
                        {
                            // The app id comes from the parent application element and the build
                            // id from the build element itself.
                            appId = xmlBuildNode.ParentNode.Attributes["app_id"].Value;
                            buildId = xmlBuildNode.Attributes["build_id"].Value;
                            // int.Parse normalises the ids: app "0012", build "345" and format xml
                            // give "12.345.xml". A non-numeric id throws FormatException, which
                            // ends the loop and is printed by Parse.
                            outputFilePath = Path.Combine(outputFolderPath,
                                String.Format("{0}.{1}.{2}", int.Parse(appId), int.Parse(buildId),
                                options._format.ToString()));

                            // pdf writes the bytes. Every other format, which
                            // OptionsWithIncompatibleArguments limits to xml, writes the XML text
                            // as returned, without the IsValidXML check the single-report path
                            // applies.
                            switch (options._format)
                            {
                                case Format.pdf:
                                    PrintReport(resultsWrapper
                                        .DetailedReportPdf(buildId), options, outputFilePath);
                                    break;
                                default:
                                    PrintReport(resultsWrapper
                                        .DetailedReport(buildId), options, false, outputFilePath);
                                    break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Finds the application by name, then its build, then the detailed report, and prints
            /// a header line and one value line. The steps stop without output when a call returns
            /// null.
            /// </summary>
            private void PassFail(Options options)
            {
                String result = GetAppList(options, false);

                if (result != null)
                {
                    String app_id = ParseAppId(options, result);

                    if (app_id != null)
                    {
                        // _app_id, and later _build_id, are written into options because
                        // GetBuildInfo and DetailedReport read them from there.
                        options._app_id = app_id;

                        result = GetBuildInfo(options, false);

                        if (result != null)
                        {
                            // A response without a build element carrying build_id leaves xmlNode
                            // null, and the attribute read throws; Parse prints the exception.
                            XmlNode xmlNode = GetXmlNode(result, "/*/*[local-name()='build'][@build_id]");
                            string build_id = xmlNode.Attributes["build_id"].Value;

                            options._build_id = build_id;

                            result = DetailedReport(options, false);

                            if (result != null)
                            {
                                xmlNode = GetXmlNode(result, "/*[local-name()='detailedreport']");

                                string headerFormat = "{0},{1},{2},{3}";
                                string submitter = null;
                                string app_name = null;
                                string version = null;
                                string passfail = null;

                                // Attributes are read only when the root has child nodes.
                                // Otherwise all four values stay null and the value line prints as
                                // ",,,".
                                if (xmlNode.HasChildNodes)
                                {
                                    XmlAttribute xmlAttr = xmlNode.Attributes["submitter"];

                                    if (xmlAttr != null)
                                    {
                                        // Each value is wrapped in double quotes as read, so a
                                        // status of Pass prints as "Pass" including the quotes.
                                        submitter = String.Format("\"{0}\"", xmlAttr.Value);
                                    }

                                    xmlAttr = xmlNode.Attributes["app_name"];

                                    if (xmlAttr != null)
                                    {
                                        app_name = String.Format("\"{0}\"", xmlAttr.Value);
                                    }

                                    xmlAttr = xmlNode.Attributes["version"];

                                    if (xmlAttr != null)
                                    {
                                        version = String.Format("\"{0}\"", xmlAttr.Value);
                                    }

                                    xmlAttr = xmlNode.Attributes["policy_compliance_status"];

                                    if (xmlAttr != null)
                                    {
                                        passfail = String.Format("\"{0}\"", xmlAttr.Value);
                                    }
                                }

                                // Both lines go through InfoWriteLine, so each carries the
                                // timestamp prefix and is also written to the log.
                                InfoWriteLine(headerFormat,
                                    "SUBMITTER", "APPLICATION", "VERSION", "PASSFAIL");
                                InfoWriteLine(headerFormat,
                                    submitter, app_name, version, passfail);
                            }
                        }
                    }
                    else
                    {
                        // A missing profile is reported on the normal output stream, and
                        // ThrowException is not called.
                        InfoWriteLine("Application profile \"{0}\" could not be located.", options._app_name);
                    }
                }
            }

            /// <summary>
            /// Switches users from the filtered user list to SAML: every listed user when
            /// --username is absent, otherwise only the named user.
            /// </summary>
            private void SwitchToSaml(Options options)
            {
                String result = GetUserList(options, false);

                if (result != null)
                {
                    InfoWriteLine("Attempting to switch user(s) to SAML.");

                    // Matches users elements that carry a usernames attribute, each holding a
                    // comma-separated list of names.
                    XmlNodeList usernamesListNodes = GetXmlNodeList(result,
                        "/*/*[local-name()='users'][@usernames]");

                    if (usernamesListNodes.Count > 0)
                    {
                        // The requested name is captured first because the loop below overwrites
                        // options._username with each listed name.
                        String username = options._username;
                        List<String> usernames;

                        foreach (XmlNode usernamesListNode in usernamesListNodes)
                        {
                            // The attribute is split on commas only, with no trimming of spaces,
                            // and an empty attribute yields a single empty name.
                            usernames = new List<String>(usernamesListNode.Attributes["usernames"].Value
                                .Split(new char[] { ',' }));

                            // With no --username every listed name is switched. The local username
                            // stays null, so later users elements are processed in full too. The
                            // named-user branch uses List.Contains, an exact, case-sensitive
                            // match.
                            if (username == null && usernames.Count > 0)
                            {
                                foreach (String name in usernames)
                                {
                                    options._username = name;
                                    InfoWriteLine("\r\nAttempting to switch user \"{0}\" to SAML.",
                                        options._username);

                                    String switchResult = SwitchUserToSAML(options, false);

                                    // switchResult is null when GetUserInfo failed. InfoWriteLine
                                    // then prints only the timestamp, since FormatText returns the
                                    // null text unchanged.
                                    InfoWriteLine(switchResult);
                                }
                            }
                            else if (usernames.Contains(username))
                            {
                                InfoWriteLine("\r\nAttempting to switch user \"{0}\" to SAML.",
                                    options._username);

                                String switchResult = SwitchUserToSAML(options, false);

                                InfoWriteLine(switchResult);
                            }
                            else
                            {
                                InfoWriteLine("\r\nUser list does not contain user \"{0}\".", username);
                            }
                        }
                    }
                    else
                    {
                        // Reached when the response has no users element with a usernames
                        // attribute.
                        InfoWriteLine("\r\nUser list could not be located.");
                    }
                }
            }

            /// <summary>
            /// Finds or creates the named application profile, stores its id in options and
            /// continues with CommonUploadAndScan. Every failure on this path ends in
            /// ThrowException.
            /// </summary>
            private void UploadAndScan(Options options)
            {
                String result = GetAppList(options, false);

                if (result != null)
                {
                    String app_id = ParseAppId(options, result);

                    if (app_id != null)
                    {
                        InfoWriteLine("\r\nApplication profile \"{0}\" (appid={1}) was located.",
                            options._app_name, app_id);
                    }
                    else
                    {
                        // Only an explicit true creates the profile. Otherwise result still holds
                        // the app list and app_id is null, which leads to the error message below.
                        if (options._create_profile == TrueOrFalse.@true)
                        {
                            InfoWriteLine("\r\nAttempting to create a new application profile with name \"{0}\" and criticality \"{1}\".",
                                options._app_name, APICallText.ToString(options._business_criticality));
                            result = CreateApp(options, false);

                            if (result != null)
                            {
                                XmlNode xmlNode = GetXmlNode(result, "/*/*[local-name()='application'][@app_id]");
                                app_id = xmlNode.Attributes["app_id"].Value;

                                if (app_id != null)
                                {
                                    // A fixed wait of 5 * 1000 = 5000 ms separates creating the
                                    // profile from the sandbox and build calls that use its id.
                                    short delaySeconds = 5;
                                    InfoWriteLine("\r\nThe app_id of the new application profile is \"{0}\".", app_id);
                                    InfoWriteLine("Waiting {0} seconds before attempting to continue.", delaySeconds);
                                    Thread.Sleep(delaySeconds * 1000);
                                }
                            }
                        }
                    }

                    // result is null here only if CreateApp failed. A non-null result with a null
                    // app_id means the profile was neither found nor created.
                    if (result != null)
                    {
                        if (app_id != null)
                        {
                            options._app_id = app_id;
                            CommonUploadAndScan(options);
                            return;
                        }
                        else
                        {
                            ErrorWriteLine("\r\nAn app_id could not be located for application profile \"{0}\".",
                                options._app_name);
                        }
                    }
                }

                // Reached on every failure path, since the success path returns early.
                ThrowException(options);
            }

            /// <summary>
            /// Confirms the given app id by finding its name in the app list. In the rest of the
            /// flow the name appears only in progress messages.
            /// </summary>
            private void UploadAndScanByAppId(Options options)
            {
                String result = GetAppList(options, false);

                if (result != null)
                {
                    String app_name = ParseAppName(options, result);

                    if (app_name != null)
                    {
                        InfoWriteLine("\r\nApplication profile \"{0}\" (appid={1}) was located.",
                            app_name, options._app_id);

                        options._app_name = app_name;
                        // _app_id is already set from the command line, so the common flow can
                        // continue directly.
                        CommonUploadAndScan(options);
                        return;
                    }
                    else
                    {
                        ErrorWriteLine("\r\nAn application profile could not be located for appid=\"{0}\".",
                                options._app_id);
                    }
                }

                ThrowException(options);
            }

            /// <summary>
            /// Resolves the optional sandbox so both _sandbox_id and _sandbox_name are set before
            /// the build is created. With neither given, no lookup happens, error stays false and
            /// the build step runs.
            /// </summary>
            private void CommonUploadAndScan(Options options)
            {
                bool error = false;

                if (options._sandbox_id != null || options._sandbox_name != null)
                {
                    // error starts true once a sandbox is requested and is cleared only when the
                    // sandbox is resolved, so every failed lookup ends in ThrowException.
                    error = true;
                    String result = GetSandboxList(options, false);

                    if (result != null)
                    {
                        // A sandbox id takes precedence and is only looked up for its name; there
                        // is no creation in this branch.
                        if (options._sandbox_id != null)
                        {
                            String sandbox_name = ParseSandboxName(options, result);

                            if (sandbox_name != null)
                            {
                                InfoWriteLine("\r\nSandbox \"{0}\" (sandboxid={1}) was located.",
                                    sandbox_name, options._sandbox_id);

                                options._sandbox_name = sandbox_name;
                                error = false;
                            }
                            else
                            {
                                ErrorWriteLine("\r\nA sandbox could not be located for sandboxid=\"{0}\".",
                                    options._sandbox_id);
                            }
                        }
                        else
                        {
                            // Lookup by name, case-insensitive, taking the first match.
                            String sandbox_id = ParseSandboxId(options, result);

                            if (sandbox_id != null)
                            {
                                InfoWriteLine("\r\nSandbox \"{0}\" (sandboxid={1}) was located.",
                                    options._sandbox_name, sandbox_id);
                            }
                            else
                            {
                                // Only an explicit --createsandbox true creates a missing sandbox,
                                // and only in this by-name branch.
                                if (options._create_sandbox == TrueOrFalse.@true)
                                {
                                    InfoWriteLine("\r\nAttempting to create a new sandbox with name \"{0}\".",
                                        options._sandbox_name);
                                    result = CreateSandbox(options, false);

                                    if (result != null)
                                    {
                                        XmlNode xmlNode = GetXmlNode(result, "/*/*[local-name()='sandbox'][@sandbox_id]");
                                        sandbox_id = xmlNode.Attributes["sandbox_id"].Value;

                                        if (sandbox_id != null)
                                        {
                                            // Same fixed 5000 ms wait as after creating a profile,
                                            // before the new sandbox id is used.
                                            short delaySeconds = 5;
                                            InfoWriteLine("\r\nThe sandbox_id of the new sandbox is \"{0}\".", sandbox_id);
                                            InfoWriteLine("Waiting {0} seconds before attempting to continue.", delaySeconds);
                                            Thread.Sleep(delaySeconds * 1000);
                                        }
                                    }
                                }
                            }

                            // result is null only when CreateSandbox failed; otherwise sandbox_id
                            // decides success, and a missing id is reported by name.
                            if (result != null)
                            {
                                if (sandbox_id != null)
                                {
                                    options._sandbox_id = sandbox_id;
                                    error = false;
                                }
                                else
                                {
                                    ErrorWriteLine("\r\nA sandbox_id could not be located for sandbox \"{0}\".",
                                        options._sandbox_name);
                                }
                            }
                        }
                    }
                }

                if (!error)
                {
                    CreateBuildUploadAndScan(options);
                }
                else
                {
                    ThrowException(options);
                }
            }

            /// <summary>
            /// Creates the build, uploads the files and starts the pre-scan. With auto-scan off it
            /// then waits for the pre-scan, selects modules and starts the full scan. It returns on
            /// success and calls ThrowException otherwise.
            /// </summary>
            private void CreateBuildUploadAndScan(Options options)
            {
                // The comparison ignores case, so "Timestamp" also triggers the replacement with
                // the local time in yyyy-MM-dd-HH:mm:ss form.
                if (String.Compare(options._version, "timestamp", true) == 0)
                {
                    options._version = DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss");
                }

                InfoWriteLine("\r\nAttempting to create a new build with name \"{0}\".", options._version);
                String result = CreateBuild(options, false);

                // A failed CreateBuild is followed by a build info request. When that status is in
                // progress or incomplete, an extra hint explains what blocks a new build.
                if (result == null)
                {
                    String getBuildInfoResult = GetBuildInfo(options, false);
                    String buildStatus = ParseBuildStatus(getBuildInfoResult);

                    if (Build.IsInProgress(buildStatus) ||
                        Build.IsIncomplete(buildStatus))
                    {
                        ErrorWriteLine("* A scan is in progress or has failed to complete successfully. Wait for the current scan to complete or delete the failed scan from the Lanbenia Platform and try again.");
                    }
                }
                else
                {
                    // The new build's id is read from the build element directly under the root.
                    XmlNode xmlNode = GetXmlNode(result, "/*/*[local-name()='build'][@build_id]");
                    String build_id = xmlNode.Attributes["build_id"].Value;

                    if (build_id != null)
                    {
                        InfoWriteLine("\r\nThe build_id of the new build is \"{0}\".", build_id);
                    }

                    // The id must be in options before the status polling and GetPreScanResults,
                    // which read _build_id.
                    options._build_id = build_id;
                    // _save_as is cleared so a --saveas value cannot rename the uploaded files;
                    // UploadFiles derives names only from --pattern and --replacement.
                    options._save_as = null;

                    UploadFiles(options, false, options._file);

                    InfoWriteLine("\r\nStarting pre-scan verification for application \"{0}\" {1}build \"{2}\".",
                        options._app_name, (options._sandbox_name != null ? String.Format("sandbox \"{0}\" ",
                        options._sandbox_name) : String.Empty), options._version);

                    // 0 means --autoscan was not given. Defaulting to true makes the pre-scan
                    // request ask for an automatic scan. An include or exclude filter keeps it
                    // unset so that modules are chosen below.
                    if (options._auto_scan == 0 &&
                        options._include == null && options._exclude == null)
                    {
                        options._auto_scan = TrueOrFalse.@true;
                    }

                    result = BeginPreScan(options, false);

                    if (result != null)
                    {
                        // Any value other than true, including false and an unset 0 left by a
                        // filter, takes the manual path that waits for the pre-scan.
                        if (options._auto_scan != TrueOrFalse.@true)
                        {
                            String buildInfoXml = TryGetBuildInfoXML(options);

                            if (buildInfoXml != null)
                            {
                                InfoWriteLine("\r\nPre-scan verification for application \"{0}\" {1}build \"{2}\" was successful.",
                                    options._app_name, (options._sandbox_name != null ? String.Format("sandbox \"{0}\" ",
                                    options._sandbox_name) : String.Empty), options._version);

                                result = GetPreScanResults(options, false);

                                if (result != null)
                                {
                                    // Modules with fatal errors are listed here for information
                                    // only; the selection below works by module name alone.
                                    XmlNodeList xmlModuleNodes = GetXmlNodeList(result,
                                        "/*/*[local-name()='module'][@id][@name][@status][@has_fatal_errors='true']");
                                    int xmlModuleNodesCount = xmlModuleNodes.Count;

                                    // Example: one such module prints "There is 1 module with
                                    // fatal errors:", and none prints "There are 0 modules with
                                    // fatal errors.".
                                    InfoWriteLine("\r\nThere {0} {1} module{2} with fatal errors{3}",
                                        (xmlModuleNodesCount != 1 ? "are" : "is"),
                                        xmlModuleNodesCount, (xmlModuleNodesCount != 1 ? "s" : String.Empty),
                                        (xmlModuleNodesCount > 0 ? ":" : "."));

                                    for (int i = 0; i < xmlModuleNodesCount; ++i)
                                    {
                                        InfoWriteLine("\r\nModule ID: {0}", xmlModuleNodes[i].Attributes["id"].Value);
                                        InfoWriteLine("Module Name: {0}", xmlModuleNodes[i].Attributes["name"].Value);
                                    }

                                    InfoWriteLine("\r\nThe following modules will be selected to be individually scanned:");

                                    // A null list means no filter was given or nothing matched;
                                    // the flags below then select modules without an explicit
                                    // list.
                                    options._modules = SelectUploadAndScanModuleList(options, result);
                                    // Traced cases. With a module list, all three flags become
                                    // false. With no list and --selected not true, top-level is
                                    // true and the other two false. With no list and --selected
                                    // true, selected is true and the other two false.
                                    // Previously-selected ends false in each case.
                                    options._scan_all_top_level_modules =
                                        (options._modules == null && options._scan_selected_modules != TrueOrFalse.@true) ?
                                        TrueOrFalse.@true : TrueOrFalse.@false;
                                    options._scan_selected_modules =
                                        (options._modules == null && options._scan_all_top_level_modules == TrueOrFalse.@false) ?
                                        TrueOrFalse.@true : TrueOrFalse.@false;
                                    options._scan_previously_selected_modules =
                                        (options._modules == null && options._scan_selected_modules == TrueOrFalse.@false &&
                                        options._scan_all_top_level_modules == TrueOrFalse.@false) ?
                                        TrueOrFalse.@true : TrueOrFalse.@false;

                                    if (options._modules == null)
                                    {
                                        InfoWriteLine("\r\nAll the top level modules.");
                                    }

                                    InfoWriteLine("\r\nSubmitting application \"{0}\" {1}build \"{2}\" for scanning.",
                                        options._app_name, (options._sandbox_name != null ? String.Format("sandbox \"{0}\" ",
                                        options._sandbox_name) : String.Empty), options._version);

                                    // BeginScan reads the module list and flags just computed,
                                    // along with _app_id and _sandbox_id.
                                    result = BeginScan(options, false);

                                    if (result != null)
                                    {
                                        InfoWriteLine("\r\nApplication \"{0}\" (appid={1}) {2}build \"{3}\" (buildid={4}) successfully submitted for scanning.",
                                            options._app_name, options._app_id, (options._sandbox_name != null ?
                                            String.Format("sandbox \"{0}\" (sandboxid={1}) ",
                                            options._sandbox_name, options._sandbox_id) : String.Empty),
                                            options._version, options._build_id);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With auto-scan on, the method ends after the pre-scan request; this
                            // message is the only report of what happens next.
                            InfoWriteLine("\r\nApplication \"{0}\" {1}build \"{2}\" will be automatically submitted for scanning if the pre-scan verification is successful.",
                                options._app_name, (options._sandbox_name != null ? String.Format("sandbox \"{0}\" ",
                                options._sandbox_name) : String.Empty), options._version);
                            return;
                        }
                    }
                }

                // Reached when CreateBuild, BeginPreScan, the status wait, the pre-scan results or
                // BeginScan fail.
                ThrowException(options);
            }

            /// <summary>
            /// Returns the comma-separated ids of modules whose names pass the include and exclude
            /// patterns, printing each chosen module. It returns null when neither pattern is set
            /// or no module passes.
            /// </summary>
            private String SelectUploadAndScanModuleList(Options options, String xmlPreScanResult)
            {
                String includePattern = !String.IsNullOrEmpty(options._include) ?
                    EscapeIncludeExcludePattern(options._include) : null;
                String excludePattern = !String.IsNullOrEmpty(options._exclude) ?
                    EscapeIncludeExcludePattern(options._exclude) : null;
                String result = null;

                if (includePattern != null || excludePattern != null)
                {
                    XmlNodeList xmlModuleNodes = GetXmlNodeList(xmlPreScanResult,
                        "/*/*[local-name()='module'][@id][@name]");
                    int xmlModuleNodesCount = xmlModuleNodes.Count;

                    if (xmlModuleNodesCount > 0)
                    {
                        List<String> moduleIds = new List<String>();

                        for (int i = 0; i < xmlModuleNodesCount; ++i)
                        {
                            String name = xmlModuleNodes[i].Attributes["name"].Value;

                            // Example: include "lib*" and exclude "libtest*" with module names
                            // libcore, libtest1 and app keep only libcore. The patterns are
                            // "^lib.*$" and "^libtest.*$", and Regex.IsMatch is case-sensitive.
                            if ((includePattern == null ||
                                Regex.IsMatch(name, includePattern))
                                &&
                                (excludePattern == null ||
                                !Regex.IsMatch(name, excludePattern))
                                )
                            {
                                String id = xmlModuleNodes[i].Attributes["id"].Value;
                                moduleIds.Add(id);

                                InfoWriteLine("\r\nModule ID: {0}", id);
                                InfoWriteLine("Module Name: {0}", name);

                                // Status is optional in the module element and is printed only
                                // when present.
                                XmlNode statusNode = xmlModuleNodes[i].Attributes["status"];

                                if (statusNode != null)
                                {
                                    InfoWriteLine("Module Status: {0}", statusNode.Value);
                                }
                            }
                        }

                        if (moduleIds.Count > 0)
                        {
                            // Ids keep the order of the module elements, as in "101,104".
                            result = String.Join(",", moduleIds.ToArray());
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Converts a comma-separated wildcard list into one anchored alternation.
            /// </summary>
            private String EscapeIncludeExcludePattern(String regexLikePattern)
            {
                // Whitespace around commas is removed and empty entries dropped, so "a*.jar ,
                // ,b?.war" becomes "a*.jar,b?.war". If every entry is empty, the joined text is
                // empty and the final pattern is "^$".
                regexLikePattern = String.Join(",", Regex.Replace(regexLikePattern, @"\s*,\s*", ",")
                    .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                // Regex.Escape makes every character literal and leaves commas alone. Then \*
                // becomes .*, each comma becomes "$|^", and \? becomes a single-character dot. So
                // "a*.jar,b?.war" gives "^a.*\.jar$|^b.\.war$".
                regexLikePattern = "^" + Regex.Escape(regexLikePattern)
                    .Replace("\\*", ".*").Replace(",", "$|^").Replace("\\?", ".") + "$";

                return regexLikePattern;
            }

            /// <summary>
            /// Returns the app_id of the first app element whose app_name equals _app_name ignoring
            /// case, or null. Only elements carrying both attributes are considered.
            /// </summary>
            private String ParseAppId(Options options, String xmlAppListResult)
            {
                XmlNodeList xmlAppInfoNodes = GetXmlNodeList(xmlAppListResult,
                    "/*/*[local-name()='app'][@app_id][@app_name]");
                String appId = null;

                foreach (XmlNode node in xmlAppInfoNodes)
                {
                    if (String.Compare(node.Attributes["app_name"].Value, options._app_name, true) == 0)
                    {
                        appId = node.Attributes["app_id"].Value;
                        break;
                    }
                }

                return appId;
            }

            /// <summary>
            /// Reverse lookup: the first app element whose app_id equals _app_id, compared ignoring
            /// case, supplies the name, or null is returned.
            /// </summary>
            private String ParseAppName(Options options, String xmlAppListResult)
            {
                XmlNodeList xmlAppInfoNodes = GetXmlNodeList(xmlAppListResult,
                    "/*/*[local-name()='app'][@app_id][@app_name]");
                String appName = null;

                foreach (XmlNode node in xmlAppInfoNodes)
                {
                    if (String.Compare(node.Attributes["app_id"].Value, options._app_id, true) == 0)
                    {
                        appName = node.Attributes["app_name"].Value;
                        break;
                    }
                }

                return appName;
            }

            /// <summary>
            /// The status comes from the analysis_unit element three levels deep. If that element
            /// is missing, xmlNode is null and the next line throws NullReferenceException.
            /// </summary>
            private String ParseBuildStatus(String xmlBuildInfoResult)
            {
                XmlNode xmlNode = GetXmlNode(xmlBuildInfoResult,
                    "/*/*/*[local-name()='analysis_unit'][@status]");
                String buildStatus = xmlNode.Attributes.GetNamedItem("status").Value;

                return buildStatus;
            }

            /// <summary>
            /// The version comes from the build element directly under the root, with the same null
            /// behaviour as the status.
            /// </summary>
            private String ParseBuildVersion(String xmlBuildInfoResult)
            {
                XmlNode xmlNode = GetXmlNode(xmlBuildInfoResult,
                    "/*/*[local-name()='build'][@version]");
                String buildVersion = xmlNode.Attributes.GetNamedItem("version").Value;

                return buildVersion;
            }

            /// <summary>
            /// First sandbox element whose sandbox_name equals _sandbox_name ignoring case supplies
            /// the id, or null is returned.
            /// </summary>
            private String ParseSandboxId(Options options, String xmlSandboxListResult)
            {
                XmlNodeList xmlSandboxInfoNodes = GetXmlNodeList(xmlSandboxListResult,
                    "/*/*[local-name()='sandbox'][@sandbox_id][@sandbox_name]");
                String sandboxId = null;

                foreach (XmlNode node in xmlSandboxInfoNodes)
                {
                    if (String.Compare(node.Attributes["sandbox_name"].Value, options._sandbox_name, true) == 0)
                    {
                        sandboxId = node.Attributes["sandbox_id"].Value;
                        break;
                    }
                }

                return sandboxId;
            }

            /// <summary>
            /// First sandbox element whose sandbox_id equals _sandbox_id ignoring case supplies the
            /// name, or null is returned.
            /// </summary>
            private String ParseSandboxName(Options options, String xmlSandboxListResult)
            {
                XmlNodeList xmlSandboxInfoNodes = GetXmlNodeList(xmlSandboxListResult,
                    "/*/*[local-name()='sandbox'][@sandbox_id][@sandbox_name]");
                String sandboxName = null;

                foreach (XmlNode node in xmlSandboxInfoNodes)
                {
                    if (String.Compare(node.Attributes["sandbox_id"].Value, options._sandbox_id, true) == 0)
                    {
                        sandboxName = node.Attributes["sandbox_name"].Value;
                        break;
                    }
                }

                return sandboxName;
            }

            /// <summary>
            /// Walks the paths depth-first. A file is uploaded, and a directory recurses into its
            /// files first and then its subdirectories. File.GetAttributes throws for a missing
            /// path, which ends the whole run and is printed by Parse.
            /// </summary>
            private void UploadFiles(Options options, bool printReports, params String[] path)
            {
                foreach (String p in path)
                {
                    if ((File.GetAttributes(p) & FileAttributes.Directory) !=
                        FileAttributes.Directory)
                    {
                        // Reset for every file so a rename computed for one file does not carry
                        // over to the next.
                        options._save_as = null;

                        if (options._pattern != null && options._replacement != null)
                        {
                            String currentFileName = Path.GetFileName(p);
                            String replacedFileName = ReplaceFileName(currentFileName,
                                options._pattern, options._replacement);

                            // Case-sensitive comparison; a save-as name is set only when the
                            // replacement actually changed the name.
                            if (String.Compare(currentFileName, replacedFileName, false) != 0)
                            {
                                options._save_as = replacedFileName;
                            }
                        }

                        // UploadFile reads the path from _file[0], so the current path is written
                        // there first.
                        options._file[0] = p;
                        String result = UploadFile(options, printReports);

                        // The rename is announced only when the upload response passed IsValidXML.
                        if (result != null && options._save_as != null)
                        {
                            InfoWriteLine(@"""{0}"" will be saved as ""{1}"".",
                                Path.GetFileName(p), options._save_as);
                        }
                    }
                    else
                    {
                        UploadFiles(options, printReports, Directory.GetFiles(p));
                        UploadFiles(options, printReports, Directory.GetDirectories(p));
                    }
                }
            }

            /// <summary>
            /// Renames a file name by matching it against the wildcard pattern and expanding the
            /// replacement with the captured groups. An empty argument or a non-matching name
            /// returns the name unchanged.
            /// </summary>
            private String ReplaceFileName(String fileName, String pattern, String replacement)
            {
                if (!String.IsNullOrEmpty(fileName) &&
                    !String.IsNullOrEmpty(pattern) &&
                    !String.IsNullOrEmpty(replacement))
                {
                    try
                    {
                        // Example: pattern "*-*-SNAPSHOT.war" and replacement
                        // "$1-master-SNAPSHOT.war" turn "app-branch-SNAPSHOT.war" into
                        // "app-master-SNAPSHOT.war". Group 1 captures "app" and group 2 "branch".
                        Match fileNameMatch = Regex.Match(fileName,
                            EscapeFileNamePattern(pattern), RegexOptions.None);

                        if (fileNameMatch.Success)
                        {
                            // Groups.Count includes group 0, the whole match, so subtracting 1
                            // gives the number of wildcard captures the replacement may reference.
                            return fileNameMatch.Result(EscapeReplacementPattern(replacement,
                                fileNameMatch.Groups.Count - 1));
                        }
                    }
                    // Ignore malformed pattern or replacement strings.
                    catch (Exception) { }
                }

                return fileName;
            }

            /// <summary>
            /// Each ? captures exactly one character and each * captures lazily, so every wildcard
            /// is a numbered group in left-to-right order. "*-*-SNAPSHOT.war" becomes
            /// "^(.*?)-(.*?)-SNAPSHOT\.war$", and with laziness "a-b-c-SNAPSHOT.war" gives group 1
            /// "a" and group 2 "b-c".
            /// </summary>
            private String EscapeFileNamePattern(String pattern)
            {
                pattern = "^" + Regex.Escape(pattern).Replace(@"\?", "(.)").Replace(@"\*", "(.*?)") + "$";

                return pattern;
            }

            // Escape undefined $\d or undefined ${\d}.
            private String EscapeReplacementPattern(String replacement, int groupCount)
            {
                // Finds every run of dollar signs followed by a number or a braced number, so "$2"
                // and "${2}" are both handled.
                replacement = Regex.Replace(replacement, @"(\$+)(\{\d+\}|\d+)",
                    new MatchEvaluator(delegate(Match match)
                {
                    String dollars = match.Groups[1].Value;
                    String numberedGroup = match.Groups[2].Value;
                    String numberString = numberedGroup.StartsWith("{") && numberedGroup.EndsWith("}") ?
                        numberedGroup.Substring(1, numberedGroup.Length - 2) : numberedGroup;
                    int number;

                    // An even run of dollars is all escaped dollars, leaving the number literal,
                    // so it is kept as is. An odd run is a live reference, kept only when the
                    // number parses as an int no larger than groupCount. Numbers too large for int
                    // fail TryParse and are escaped.
                    if (dollars.Length % 2 == 0 ||
                        int.TryParse(numberString, out number) && number <= groupCount)
                    {
                        return dollars + numberedGroup;
                    }
                    else
                    {
                        // One more dollar makes the run even. With two groups, "$1-$3" becomes
                        // "$1-$$3", and Match.Result then produces "app-$3" instead of an
                        // unresolved reference.
                        return dollars + @"$" + numberedGroup;
                    }
                }), RegexOptions.None);

                return replacement;
            }

            private String EscapeReplacementToken(String replacementToken, int groupCount)
            {
                return replacementToken;
            }

            /// <summary>
            /// Polls build info until the pre-scan leaves its submitted state. It returns the last
            /// response if the build reached pre-scan success or already moved on to scanning or
            /// results, and null otherwise.
            /// </summary>
            private String TryGetBuildInfoXML(Options options)
            {
                String result = null;
                short delayMinutes = pollInterval;
                String buildStatus = null;
                String version = null;

                // A failed GetBuildInfo ends the loop with result null, which the method returns.
                while ((result = GetBuildInfo(options, false)) != null)
                {
                    buildStatus = ParseBuildStatus(result);
                    version = ParseBuildVersion(result);

                    // These comparisons ignore case, unlike the Build helpers.
                    if (String.Compare(buildStatus, "Pre-Scan Submitted", true) == 0
                        || String.Compare(buildStatus, "Preflight Submitted", true) == 0)
                    {
                        InfoWriteLine("\r\nThe status of \"{0}\" is \"{1}\".\r\nRequesting build info again in {2} minutes.",
                            version, buildStatus, delayMinutes);
                        // Minutes to milliseconds: the default 2 gives 2 * 1000 * 60 = 120000 ms.
                        // The short is promoted to int, and even 32767 minutes (1,966,020,000 ms)
                        // stays below Int32.MaxValue.
                        Thread.Sleep(delayMinutes * 1000 * 60);
                    }
                    else
                    {
                        break;
                    }
                }

                // A successful pre-scan in either spelling skips this block and returns the
                // response as is.
                if (result != null
                    && String.Compare(buildStatus, "Pre-Scan Success", true) != 0
                    && String.Compare(buildStatus, "Preflight Success", true) != 0)
                {
                    // These states mean scanning already started. They are reported as information
                    // and the response is still returned, so the caller goes on to read pre-scan
                    // results.
                    if (String.Compare(buildStatus, "Scan In Process", true) == 0
                        || String.Compare(buildStatus, "Submitted to Engine", true) == 0
                        || String.Compare(buildStatus, "Results Ready", true) == 0)
                    {
                        InfoWriteLine("\r\nThe status of the \"{0}\" is \"{1}\".",
                            version, buildStatus);
                    }
                    else
                    {
                        // Any other status, such as Pre-Scan Failed or No Modules Defined, is an
                        // error, and null tells the caller to stop.
                        ErrorWriteLine("\r\nThe status of \"{0}\" is \"{1}\". Unable to continue.",
                            version, buildStatus);
                        result = null;
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns a one-line outcome message, or null when the user info request failed.
            /// </summary>
            private String SwitchUserToSAML(Options options, bool printReports)
            {
                String result = null;

                String userInfoXml = GetUserInfo(options, printReports);

                if (userInfoXml != null)
                {
                    String type = null;
                    String email = null;
                    String isSamlUser = null;
                    // All three values come from the login_account element; an attribute that is
                    // missing leaves its variable null.
                    XmlNode xmlNode = GetXmlNode(userInfoXml,
                        "/*/*[local-name()='login_account']");
                    XmlAttribute xmlAttr = xmlNode.Attributes["login_account_type"];

                    if (xmlAttr != null)
                    {
                        type = xmlAttr.Value;
                    }

                    xmlAttr = xmlNode.Attributes["email_address"];

                    if (xmlAttr != null)
                    {
                        email = xmlAttr.Value;
                    }

                    xmlAttr = xmlNode.Attributes["is_saml_user"];

                    if (xmlAttr != null)
                    {
                        isSamlUser = xmlAttr.Value;
                    }

                    // String.Compare with a null type is non-zero, so a missing account type is
                    // treated as a non-API user.
                    if (String.Compare(type, "api", true) == 0)
                    {
                        result = String.Format(@"API user ""{0}"" cannot use SAML.", options._username);
                    }
                    else
                    {
                        // A missing is_saml_user attribute likewise counts as not yet using SAML.
                        if (String.Compare(isSamlUser, "true", true) == 0)
                        {
                            result = String.Format(@"User ""{0}"" already uses SAML.", options._username);
                        }
                        else
                        {
                            // The current e-mail address is copied into options so UpdateUser
                            // resends it. Every other option field, including user-list filters
                            // given on the command line, is sent as well.
                            options._email_address = email;
                            options._is_saml_user = TrueOrFalse.@true;

                            userInfoXml = UpdateUser(options, printReports);

                            if (userInfoXml != null)
                            {
                                result = String.Format(@"User ""{0}"" switched to SAML.", options._username);
                            }
                            else
                            {
                                result = String.Format(@"User ""{0}"" could not be switched to SAML.", options._username);
                            }
                        }
                    }
                }

                return result;
            }

            private bool PrintReport(byte[] bytesResult, Options options)
            {
                return PrintReport(bytesResult, options, null);
            }

            /// <summary>
            /// Writes a PDF response to altFilePath, or to --outputfilepath when altFilePath is
            /// null, and returns true only after the bytes are written. A non-pdf format or a
            /// missing path is reported as an error with nothing written.
            /// </summary>
            private bool PrintReport(byte[] bytesResult, Options options,
                String altFilePath)
            {
                byte[] bytes = null;

                switch (options._format)
                {
                    case Format.pdf:
                        bytes = bytesResult;
                        break;
                    default:
                        ErrorWriteLine("Format \"{0}\" not supported for Action \"{1}\".",
                            options._format, options._action);
                        break;
                }

                bool writeSucceeded = false;

                if (bytes != null)
                {
                    String outputFilePath = altFilePath ?? options._output_filepath;

                    if (!String.IsNullOrEmpty(outputFilePath))
                    {
                        // The bytes go to the writer's underlying stream, bypassing the text
                        // encoder, so the file holds exactly the response bytes. An existing file
                        // is overwritten.
                        using (StreamWriter sw = new StreamWriter(outputFilePath))
                        {
                            sw.BaseStream.Write(bytes, 0, bytes.Length);
                            DisplayFileDownloadedMessage(outputFilePath);
                        }

                        writeSucceeded = true;
                    }
                    else
                    {
                        ErrorWriteLine("Action \"{0}\" resulted in the following error(s):\r\nOutput filepath is missing.",
                            options._action);
                    }
                }
                else
                {
                    // bytes is null either for a non-pdf format, already reported above, or when
                    // the wrapper returned no data. A non-pdf format therefore produces two error
                    // lines.
                    ErrorWriteLine("Unable to retrieve data in \"{0}\" format.", options._format);
                }

                return writeSucceeded;
            }

            /// <summary>
            /// Single-action printing goes through this overload: unindented text to the
            /// command-line output path.
            /// </summary>
            private bool PrintReport(String xmlResult, Options options)
            {
                return PrintReport(xmlResult, options, false);
            }

            private bool PrintReport(String xmlResult, Options options,
                bool indentXml)
            {
                return PrintReport(xmlResult, options, indentXml, null);
            }

            /// <summary>
            /// Converts an XML response into output text by format, then writes it to a file or the
            /// console. text and pdf have no conversion here and end in the unsupported-format
            /// error.
            /// </summary>
            private bool PrintReport(String xmlResult, Options options,
                bool indentXml, String altFilePath)
            {
                String text = null;

                switch (options._format)
                {
                    case Format.xml:
                        // GetIndentedXmlString returns the original text when reindenting fails,
                        // so xml output is never lost to a formatting error.
                        text = (indentXml ? GetIndentedXmlString(xmlResult) :
                            xmlResult);
                        break;
                    case Format.csv:
                        text = GetCsvString(xmlResult);
                        break;
                    default:
                        ErrorWriteLine("Format \"{0}\" not supported for Action \"{1}\".",
                            options._format, options._action);
                        break;
                }

                bool writeSucceeded = false;

                if (!String.IsNullOrEmpty(text))
                {
                    String outputFilePath = altFilePath ?? options._output_filepath;

                    if (!String.IsNullOrEmpty(outputFilePath))
                    {
                        // Encoding.UTF8 writes a byte-order mark at the start, and false means an
                        // existing file is overwritten.
                        using (TextWriter sw = new StreamWriter(outputFilePath, false, Encoding.UTF8))
                        {
                            sw.Write(text);
                            DisplayFileDownloadedMessage(outputFilePath);
                        }
                    }
                    else
                    {
                        // Console output goes straight through ConsoleWriteLine, so the report
                        // gets no timestamp and is not copied to the log.
                        ConsoleWriteLine(false, text);
                    }

                    // True for both file and console output; only empty converted text counts as
                    // failure.
                    writeSucceeded = true;
                }
                else
                {
                    ErrorWriteLine("Unable to retrieve data in \"{0}\" format.", options._format);
                }

                return writeSucceeded;
            }

            /// <summary>
            /// The success test for XML calls: an invalid response is neither printed nor returned.
            /// The composite flows treat the resulting null as failure.
            /// </summary>
            private String PrintResultAndReturnIfValid(String result, Options options,
                bool isValid, bool print)
            {
                if (isValid && print)
                {
                    PrintReport(result, options);
                }

                return ((isValid) ? result : null);
            }

            /// <summary>
            /// Prints the destination after a report file is written; an empty path prints nothing.
            /// </summary>
            private void DisplayFileDownloadedMessage(String filePath)
            {
                if (!String.IsNullOrEmpty(filePath))
                {
                    InfoWriteLine("Output filepath: {0}", filePath);
                }
            }

            /// <summary>
            /// Attached to the upload wrapper's pre-upload event; prints the path before each file
            /// upload starts.
            /// </summary>
            private void DisplayPreFileUploadMessage(String filePath)
            {
                if (!String.IsNullOrEmpty(filePath))
                {
                    InfoWriteLine("\r\nUploading: {0}", filePath);
                }
            }

            /// <summary>
            /// Attached to the upload wrapper's progress event. It prints only events flagged
            /// significant whose percentage lies in 0..100, right-aligned in three characters, as
            /// in "Uploaded:  50%".
            /// </summary>
            private void DisplayProgressChangedMessage(int percentage,
                long bytesSent, long totalBytesToSend, bool isSignificant)
            {
                if (percentage >= 0 && percentage <= 100)
                {
                    if (isSignificant)
                    {
                        InfoWriteLine("Uploaded: {0,3}%", percentage);
                    }
                }
            }

            /// <summary>
            /// Formats the message, timestamps it and sends it to standard output and to the log.
            /// ErrorWriteLine differs only in using the error writer.
            /// </summary>
            protected void InfoWriteLine(String format, params Object[] args)
            {
                String text = AddTimeStamp(FormatText(format, args));

                ConsoleWriteLine(false, text);
                LogWriteLine(text);
            }

            protected void ErrorWriteLine(String format, params Object[] args)
            {
                String text = AddTimeStamp(FormatText(format, args));

                ConsoleWriteLine(true, text);
                LogWriteLine(text);
            }

            private void ConsoleWriteLine(bool isErrorMessage, String text)
            {
                if (isErrorMessage)
                {
                    if (errorWriter != null)
                    {
                        errorWriter.WriteLine(text);
                    }
                }
                else
                {
                    if (outputWriter != null)
                    {
                        outputWriter.WriteLine(text);
                    }
                }
            }

            /// <summary>
            /// Flushing after each line keeps the log complete up to the latest message even if a
            /// later step throws. Empty text, such as the action line for an unset action, is
            /// skipped.
            /// </summary>
            private void LogWriteLine(String text)
            {
                if (logWriter != null && !String.IsNullOrEmpty(text))
                {
                    logWriter.WriteLine(text);
                    logWriter.Flush();
                }
            }

            /// <summary>
            /// String.Format runs only when arguments are given. A message with braces but no
            /// arguments, such as a server message, prints literally instead of throwing
            /// FormatException.
            /// </summary>
            private String FormatText(String format, params Object[] args)
            {
                return ((args == null || args.Length == 0) ?
                    format : String.Format(format, args));
            }

            /// <summary>
            /// Prefixes "[yy.MM.dd HH:mm:ss] " and repeats it after every Environment.NewLine, so
            /// each line of a multi-line message is stamped. Null text yields just the prefix.
            /// </summary>
            private String AddTimeStamp(String text)
            {
                String timeStamp = String.Format("[{0}] ",
                    DateTime.Now.ToString("yy.MM.dd HH:mm:ss"));

                return timeStamp + ((text != null) ?
                    text.Replace(Environment.NewLine, Environment.NewLine + timeStamp) : String.Empty);
            }

            /// <summary>
            /// No XML parsing happens here: a response counts as valid when GetErrorString finds no
            /// error element text. Otherwise the messages are printed with each line prefixed by "*
            /// ".
            /// </summary>
            private bool IsValidXML(String xmlResult, Options options)
            {
                bool isValid = false;
                String message = GetErrorString(xmlResult);

                if (String.IsNullOrEmpty(message))
                {
                    isValid = true;
                }
                else
                {
                    ErrorWriteLine("\r\n* Action \"{0}\" returned the following message:\r\n* {1}\r\n", options._action,
                        message.Replace("\r\n", "\r\n* "));
                    isValid = false;
                }

                return isValid;
            }

            /// <summary>
            /// Collects the text of every &lt;error&gt;...&lt;/error&gt; element, one per line. The
            /// pattern needs the tag written exactly so, and its dot does not cross line breaks, so
            /// multi-line error text is not matched.
            /// </summary>
            private String GetErrorString(String xmlString)
            {
                String stringItem = String.Empty;
                StringBuilder builder = new StringBuilder();

                string pattern = "<error>(?<text>.*?)</error>";

                foreach (Match m in Regex.Matches(xmlString, pattern))
                {
                    builder.AppendLine(m.Groups["text"].Value);
                }

                stringItem = builder.ToString();

                // AppendLine leaves a trailing newline that is cut off: errors "A" and "B" give
                // "A\r\nB" on Windows. No errors gives an empty string, which IsValidXML treats as
                // valid.
                if (stringItem.Contains(Environment.NewLine))
                {
                    stringItem =
                        stringItem.Substring(0, stringItem.LastIndexOf(Environment.NewLine));
                }

                return stringItem;
            }

            /// <summary>
            /// Flattens the children of the root element into CSV. The first time an element name
            /// appears, a blank line (except before the first group) and a header row of
            /// upper-cased attribute names are written. Later elements with the same name write
            /// values only. Values containing a space, a comma or a quote are quoted, and embedded
            /// quotes are doubled.
            /// </summary>
            private String GetCsvString(String xmlString)
            {
                StringBuilder builder = new StringBuilder();
                XmlNodeList xmlNodes = GetXmlNodeList(xmlString, "/*/*");

                if (xmlNodes != null)
                {
                    List<String> xmlElementNames = new List<String>();
                    String[] attributeNames = null;
                    String[] attributeValues = null;

                    for (int i = 0; i < xmlNodes.Count; i++)
                    {
                        XmlNode xmlNode = xmlNodes[i];

                        if (xmlNode != null)
                        {
                            attributeValues = new String[xmlNode.Attributes.Count];
                            // Grouping is by element name as first seen. An element name that
                            // reappears after another name writes values only, with no new header.
                            bool isFirstGroupOfResults = !xmlElementNames.Contains(xmlNode.Name);

                            if (isFirstGroupOfResults)
                            {
                                xmlElementNames.Add(xmlNode.Name);
                                // Header names come from the first element of each name; later
                                // elements of that name are written in their own attribute order.
                                attributeNames = new String[xmlNode.Attributes.Count];

                                if (i > 0)
                                {
                                    builder.AppendLine();
                                }
                            }

                            for (int j = 0; j < xmlNode.Attributes.Count; j++)
                            {
                                if (isFirstGroupOfResults)
                                {
                                    attributeNames[j] = xmlNode.Attributes[j].Name.ToUpper();
                                }

                                String escapedValue = xmlNode
                                    .Attributes[j].Value.Replace("\"", "\"\"");
                                // Quotes are doubled first, then the value is quoted if it holds a
                                // space, comma or quote: a "b" becomes "a ""b""".
                                String format = escapedValue.IndexOfAny(new[] { ' ', ',', '"' }) >= 0 ?
                                    "\"{0}\"" : "{0}";

                                attributeValues[j] = String.Format(format, escapedValue);
                            }

                            if (isFirstGroupOfResults)
                            {
                                builder.AppendLine(String.Join(",", attributeNames));
                            }

                            builder.AppendLine(String.Join(",", attributeValues));
                        }
                    }
                }

                return builder.ToString();
            }

            /// <summary>
            /// Re-serialises the response with indentation; any parse or write failure returns the
            /// input unchanged.
            /// </summary>
            private String GetIndentedXmlString(String xmlString)
            {
                String indentedXml = null;

                try
                {
                    XmlDocument xmlDocument = GetXmlDocument(xmlString);
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;

                    using (StringWriter stringWriter = new StringWriter())
                    {
                        using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                        {
                            xmlDocument.Save(writer);
                            indentedXml = stringWriter.ToString();
                        }
                    }
                }
                catch
                {
                    indentedXml = xmlString;
                }

                return indentedXml;
            }

            /// <summary>
            /// Each call parses the string again, so callers that query one response several times
            /// parse it once per query.
            /// </summary>
            protected XmlNode GetXmlNode(String xmlString, String xPath)
            {
                XmlDocument xmlDoc = GetXmlDocument(xmlString);
                return xmlDoc.SelectSingleNode(xPath);
            }

            /// <summary>
            /// Returns every node matching the XPath; an empty list when none match.
            /// </summary>
            protected XmlNodeList GetXmlNodeList(String xmlString, String xPath)
            {
                XmlDocument xmlDoc = GetXmlDocument(xmlString);
                return xmlDoc.SelectNodes(xPath);
            }

            /// <summary>
            /// With XmlResolver set to null, LoadXml does not fetch external DTDs or entities.
            /// Malformed input throws XmlException.
            /// </summary>
            protected XmlDocument GetXmlDocument(String xmlString)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlString);

                return xmlDoc;
            }

            /// <summary>
            /// A new wrapper is built for every call. The upload wrapper also reports each file
            /// start and its progress through the two display methods.
            /// </summary>
            private UploadAPIWrapper GetUploadAPIWrapper(Options options)
            {
                UploadAPIWrapper wrapper = new UploadAPIWrapper();
                wrapper.PreUploadAsync += new PreUploadAsyncDelegate(DisplayPreFileUploadMessage);
                wrapper.ProgressChangedAsync += new ProgressChangedAsyncDelegate(DisplayProgressChangedMessage);
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private SandboxAPIWrapper GetSandboxAPIWrapper(Options options)
            {
                SandboxAPIWrapper wrapper = new SandboxAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private ResultsAPIWrapper GetResultsAPIWrapper(Options options)
            {
                ResultsAPIWrapper wrapper = new ResultsAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private AdminAPIWrapper GetAdminAPIWrapper(Options options)
            {
                AdminAPIWrapper wrapper = new AdminAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private ArcherAPIWrapper GetArcherAPIWrapper(Options options)
            {
                ArcherAPIWrapper wrapper = new ArcherAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private MitigationAPIWrapper GetMitigationAPIWrapper(Options options)
            {
                MitigationAPIWrapper wrapper = new MitigationAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            private VastAPIWrapper GetVastAPIWrapper(Options options)
            {
                VastAPIWrapper wrapper = new VastAPIWrapper();
                SetUpWrapper(wrapper, options);

                return wrapper;
            }

            /// <summary>
            /// Every wrapper gets credentials first, then proxy settings when a proxy host was
            /// given.
            /// </summary>
            private void SetUpWrapper(AbstractAPIWrapper wrapper, Options options)
            {
                SetUpCredentials(wrapper, options);
                SetUpProxyCredentials(wrapper, options);
            }

            /// <summary>
            /// A non-empty --vid selects id-and-key credentials; otherwise a user name and password
            /// are used, each with its base64 fallback.
            /// </summary>
            private void SetUpCredentials(AbstractAPIWrapper wrapper, Options options)
            {
                String vid = options._vid;

                if (String.IsNullOrEmpty(vid))
                {
                    String vuser = options._vuser;
                    String vpassword = options._vpassword;

                    // --vuser wins, and --api1 is decoded only when it is empty. A malformed value
                    // makes DecodeB64 throw ArgumentException, which Parse prints.
                    if (String.IsNullOrEmpty(vuser) && !String.IsNullOrEmpty(options._api1))
                    {
                        vuser = DecodeB64(options._api1);
                    }

                    if (String.IsNullOrEmpty(vpassword) && !String.IsNullOrEmpty(options._api2))
                    {
                        vpassword = DecodeB64(options._api2);
                    }

                    wrapper.SetUpCredentials(vuser, vpassword);
                }
                else
                {
                    // _vkey is passed as given, even when it is null or empty.
                    String vkey = options._vkey;
                    wrapper.SetUpApiCredentials(vid, vkey);
                }
            }

            /// <summary>
            /// Proxy setup is skipped entirely when _phost is null, and _pport is passed through as
            /// text.
            /// </summary>
            private void SetUpProxyCredentials(AbstractAPIWrapper wrapper, Options options)
            {
                if (options._phost != null)
                {
                    String puser = options._puser;
                    String ppassword = options._ppassword;

                    if (String.IsNullOrEmpty(puser) && !String.IsNullOrEmpty(options._api3))
                    {
                        puser = DecodeB64(options._api3);
                    }

                    if (String.IsNullOrEmpty(ppassword) && !String.IsNullOrEmpty(options._api4))
                    {
                        ppassword = DecodeB64(options._api4);
                    }

                    wrapper.SetUpProxy(options._phost, options._pport, puser, ppassword);
                }
            }

            /// <summary>
            /// Decodes base64 to bytes and reads them as UTF-8. Any decoding failure becomes an
            /// ArgumentException with a fixed message, so the bad value is not echoed.
            /// </summary>
            private String DecodeB64(String b64EncodedString)
            {
                try
                {
                    return(Encoding.UTF8.GetString(
                        System.Convert.FromBase64String(b64EncodedString)));
                }
                catch
                {
                    throw new ArgumentException("Invalid base64-encoded String.");
                }
            }

            /// <summary>
            /// All three overloads do nothing until ThrowExceptions(true) is called. This one names
            /// the action, as in "UploadAndScan failure.".
            /// </summary>
            private void ThrowException(Options options)
            {
                if (canThrowExceptions)
                {
                    throw new Exception(String.Format("{0} failure.", options._action));
                }
            }

            private void ThrowException(String message)
            {
                if (canThrowExceptions)
                {
                    throw new Exception(message);
                }
            }

            /// <summary>
            /// Parse uses this overload to rethrow an exception after PrintException has reported
            /// it.
            /// </summary>
            private void ThrowException(Exception e)
            {
                if (canThrowExceptions)
                {
                    throw e;
                }
            }

            /// <summary>
            /// Chooses the report by exception type. Parse errors get a prefix and one inner
            /// message. Web errors get credential hints for a 401 or the full chain of inner
            /// messages. Anything else gets its message and one inner message.
            /// </summary>
            private void PrintException(Exception e)
            {
                if (e is Parser.ParseException)
                {
                    ErrorWriteLine("\r\nParsing error: {0}", (e.Message != null) ? e.Message :
                        e.GetType().FullName);
                    if (e.InnerException != null &&
                        e.InnerException.Message != null)
                    {
                        ErrorWriteLine(e.InnerException.Message);
                    }
                }
                else if (e is System.Net.WebException)
                {
                    if (e.Message != null)
                    {
                        ErrorWriteLine("\r\n{0}", e.Message);

                        // The 401 test is a substring match on the message text.
                        if (e.Message.Contains("The remote server returned an error: (401)"))
                        {
                            ErrorWriteLine("Please make sure that all of the following are true:");
                            ErrorWriteLine("1. The login credentials are valid.");
                            ErrorWriteLine("2. The account is an API account with sufficient privilege.");
                            ErrorWriteLine("3. The account is not locked.");
                            ErrorWriteLine("4. This machine's internet-facing IP address is not restricted.");
                        }
                        else if (e.InnerException != null)
                        {
                            e = e.InnerException;
                            ErrorWriteLine("\t{0}", e.Message);
                            // Walks the whole InnerException chain, printing each message indented
                            // by a tab.
                            while ((e = e.InnerException) != null)
                            {
                                ErrorWriteLine("\t{0}", e.Message);
                            }
                        }
                    }
                    else
                    {
                        ErrorWriteLine("\r\n{0}", e.GetType().FullName);
                    }
                }
                else
                {
                    ErrorWriteLine("\r\n{0}", (e.Message != null) ? e.Message :
                        e.GetType().FullName);
                    if (e.InnerException != null &&
                        e.InnerException.Message != null)
                    {
                        ErrorWriteLine(e.InnerException.Message);
                    }
                }
            }

            /// <summary>
            /// Opens the log in append mode and writes a header block: an 80-dash rule, the version
            /// string, the action and a second rule. An empty version or action line is skipped by
            /// LogWriteLine.
            /// </summary>
            private void CreateLogWriter(Options options)
            {
                logWriter = new StreamWriter(options._log_filepath, true);
                LogWriteLine(new String('-', 80));
                LogWriteLine(LanneRelommand.GetVersionString());
                LogWriteLine((options._action != 0) ? String.Format("Action: {0}", 
                    options._action.ToString()) : String.Empty);
                LogWriteLine(new String('-', 80));
            }

            /// <summary>
            /// Nulls the field so a later run on the same instance without --logfilepath writes
            /// nothing to the old log.
            /// </summary>
            private void DisposeLogWriter()
            {
                if (logWriter != null)
                {
                    logWriter.Dispose();
                    logWriter = null;
                }
            }

            // Assumes there is always a header row.
            private IList<String[]> ParseCsvFileArgsList(String filePath)
            {
                // Turns each data row into an argument array of "-header" and value pairs: header
                // "action,appid" with row "GetAppInfo,123" gives {"-action", "GetAppInfo",
                // "-appid", "123"}.
                IList<String[]> args_list = new List<String[]>();
                // Each match is one cell plus its trailing comma: either a quoted cell in which ""
                // stands for a quote, or a run of non-commas. Because the pattern can match
                // nothing, Regex.Matches yields an extra empty match at the end of the line, so
                // "a,b" gives three matches.
                String csvPattern = @"(?<item>(?:""(?:""""|[^""])*"")|(?:[^,]*)),?";
                bool isHeaderRow = true;
                String[] headers = null;
                String[] argsRow = null;

                using (StreamReader sr = new StreamReader(filePath))
                {
                    String line = null;

                    while ((line = sr.ReadLine()) != null)
                    {
                        MatchCollection matches = Regex.Matches(line, csvPattern);

                        if (isHeaderRow)
                        {
                            int matchesCount = matches.Count;

                            if (matchesCount <= 0)
                            {
                                break;
                            }
                            else
                            {
                                // The trailing empty match is not a column, hence matchesCount -
                                // 1: header "action,appid" yields two headers.
                                headers = new string[matchesCount - 1];
                            }
                        }
                        else
                        {
                            // Two slots per column. A column with an empty header or an empty cell
                            // leaves its pair null, so the array can contain null entries.
                            argsRow = new String[headers.Length * 2];
                        }

                        for (int i = 0; i < headers.Length; i++)
                        {
                            String item = null;

                            // Row cells beyond the match count stay null.
                            if (i < matches.Count)
                            {
                                item = matches[i].Groups["item"].Value;

                                // Outer quotes are removed and doubled quotes collapsed: the cell
                                // "a,""b""" becomes a,"b". A cell empty after this becomes null.
                                if (Regex.IsMatch(item, @"^"".*""$"))
                                {
                                    item = item.Substring(1, item.Length - 2);
                                }

                                item = !String.IsNullOrEmpty(item) ?
                                    item.Replace(@"""""", @"""") : null;
                            }

                            if (isHeaderRow)
                            {
                                headers[i] = item;
                            }
                            else if (headers[i] != null && item != null)
                            {
                                // The header prefixed with a dash becomes the option token,
                                // followed by the cell as its value.
                                argsRow[i * 2] = '-' + headers[i];
                                argsRow[i * 2 + 1] = item;
                            }
                        }

                        // The first line read is always the header, even when it is blank.
                        if (isHeaderRow)
                        {
                            isHeaderRow = false;
                        }
                        else
                        {
                            args_list.Add(argsRow);
                        }
                    }
                }

                return args_list;
            }

            /// <summary>
            /// Runs each CSV row as a separate command against the same Options object, numbered as
            /// in "Command: 2/5". A failing row is printed and the next row still runs.
            /// </summary>
            private void ParseCsvFile(Options options, Parser.CommandLineParser parser)
            {
                IList<String[]> args_list = ParseCsvFileArgsList(options._input_filepath);

                if (args_list != null && args_list.Count > 0)
                {
                    int count = 0;
                    // The row parses use settings built with a null writer, in place of the ones
                    // Parse built with the output writer.
                    parser.Settings = new Parser.CommandLineParserSettings(null);

                    foreach (String[] args_row in args_list)
                    {
                        try
                        {
                            InfoWriteLine(new String('*', 40));
                            InfoWriteLine("Command:\t{0}/{1}", ++count, args_list.Count);
                            InfoWriteLine(new String('*', 40));
                            parser.Parse(options, args_row);
                            SwitchOptions(options);
                        }
                        catch (Exception e)
                        {
                            PrintException(e);
                        }
                    }
                }
                else
                {
                    // A file with only a header row, or no lines at all, yields no rows and is
                    // rejected with a ParseException naming the file.
                    throw new Parser.ParseException(String.Format("Invalid Input File: {0}.",
                        options._input_filepath));
                }
            }

            /// <summary>
            /// Maps the action to its method with printReport true, so single actions print their
            /// response. The composite actions at the end print progress lines instead.
            /// </summary>
            private void SwitchOptions(Options options)
            {
                switch (options._action)
                {
                    case Action.BeginPreScan:
                        {
                            BeginPreScan(options, true);
                            break;
                        }
                    case Action.BeginScan:
                        {
                            BeginScan(options, true);
                            break;
                        }
                    case Action.CreateApp:
                        {
                            CreateApp(options, true);
                            break;
                        }
                    case Action.CreateBuild:
                        {
                            CreateBuild(options, true);
                            break;
                        }
                    case Action.DeleteApp:
                        {
                            DeleteApp(options, true);
                            break;
                        }
                    case Action.DeleteBuild:
                        {
                            DeleteBuild(options, true);
                            break;
                        }
                    case Action.GetAppInfo:
                        {
                            GetAppInfo(options, true);
                            break;
                        }
                    case Action.GetAppList:
                        {
                            GetAppList(options, true);
                            break;
                        }
                    case Action.GetBuildInfo:
                        {
                            GetBuildInfo(options, true);
                            break;
                        }
                    case Action.GetBuildList:
                        {
                            GetBuildList(options, true);
                            break;
                        }
                    case Action.GetFileList:
                        {
                            GetFileList(options, true);
                            break;
                        }
                    case Action.GetPolicyList:
                        {
                            GetPolicyList(options, true);
                            break;
                        }
                    case Action.GetPreScanResults:
                        {
                            GetPreScanResults(options, true);
                            break;
                        }
                    case Action.GetVendorList:
                        {
                            GetVendorList(options, true);
                            break;
                        }
                    case Action.RemoveFile:
                        {
                            RemoveFile(options, true);
                            break;
                        }
                    case Action.UpdateApp:
                        {
                            UpdateApp(options, true);
                            break;
                        }
                    case Action.UpdateBuild:
                        {
                            UpdateBuild(options, true);
                            break;
                        }
                    case Action.UploadFile:
                        {
                            UploadFile(options, true);
                            break;
                        }
                    case Action.CreateSandbox:
                        {
                            CreateSandbox(options, true);
                            break;
                        }
                    case Action.PromoteSandbox:
                        {
                            PromoteSandbox(options, true);
                            break;
                        }
                    case Action.GetSandboxList:
                        {
                            GetSandboxList(options, true);
                            break;
                        }
                    case Action.UpdateSandbox:
                        {
                            UpdateSandbox(options, true);
                            break;
                        }
                    case Action.DetailedReport:
                        {
                            // pdf selects the byte[] variant; every other format uses the text
                            // path, where PrintReport converts or rejects it.
                            switch (options._format)
                            {
                                case Format.pdf:
                                    DetailedReportPdf(options, true);
                                    break;
                                default:
                                    DetailedReport(options, true);
                                    break;
                            }

                            break;
                        }
                    case Action.GetAppBuilds:
                        {
                            GetAppBuilds(options, true);
                            break;
                        }
                    case Action.GetCallStacks:
                        {
                            GetCallStacks(options, true);
                            break;
                        }
                    case Action.SummaryReport:
                        {
                            switch (options._format)
                            {
                                case Format.pdf:
                                    SummaryReportPdf(options, true);
                                    break;
                                default:
                                    SummaryReport(options, true);
                                    break;
                            }

                            break;
                        }
                    case Action.ThirdPartyReport:
                        {
                            // ThirdPartyReport always takes the PDF path; a non-pdf format would
                            // end in PrintReport(byte[])'s unsupported-format error.
                            ThirdPartyReportPdf(options, true);
                            break;
                        }
                    case Action.CreateTeam:
                        {
                            CreateTeam(options, true);
                            break;
                        }
                    case Action.CreateUser:
                        {
                            CreateUser(options, true);
                            break;
                        }
                    case Action.DeleteTeam:
                        {
                            DeleteTeam(options, true);
                            break;
                        }
                    case Action.DeleteUser:
                        {
                            DeleteUser(options, true);
                            break;
                        }
                    case Action.GetCurriculumList:
                        {
                            GetCurriculumList(options, true);
                            break;
                        }
                    case Action.GetTeamList:
                        {
                            GetTeamList(options, true);
                            break;
                        }
                    case Action.GetTrackList:
                        {
                            GetTrackList(options, true);
                            break;
                        }
                    case Action.GetUserInfo:
                        {
                            GetUserInfo(options, true);
                            break;
                        }
                    case Action.GetUserList:
                        {
                            GetUserList(options, true);
                            break;
                        }
                    case Action.UpdateTeam:
                        {
                            UpdateTeam(options, true);
                            break;
                        }
                    case Action.UpdateUser:
                        {
                            UpdateUser(options, true);
                            break;
                        }
                    case Action.Archer:
                        {
                            Archer(options, true);
                            break;
                        }
                    case Action.GenerateArcherReport:
                        {
                            GenerateArcherReport(options, true);
                            break;
                        }
                    case Action.DownloadArcherReport:
                        {
                            DownloadArcherReport(options, true);
                            break;
                        }
                    case Action.GenerateFlawReport:
                        {
                            GenerateFlawReport(options, true);
                            break;
                        }
                    case Action.DownloadFlawReport:
                        {
                            DownloadFlawReport(options, true);
                            break;
                        }
                    case Action.GetMitigationInfo:
                        {
                            GetMitigationInfo(options, true);
                            break;
                        }
                    case Action.UpdateMitigationInfo:
                        {
                            UpdateMitigationInfo(options, true);
                            break;
                        }
                    case Action.GetSharedReportInfo:
                        {
                            GetSharedReportInfo(options, true);
                            break;
                        }
                    case Action.GetSharedReportList:
                        {
                            GetSharedReportList(options, true);
                            break;
                        }
                    case Action.SharedReport:
                        {
                            switch (options._format)
                            {
                                case Format.pdf:
                                    SharedReportPdf(options, true);
                                    break;
                                default:
                                    SharedReport(options, true);
                                    break;
                            }

                            break;
                        }
                    case Action.AllDetailedReports:
                        {
                            AllDetailedReports(options);
                            break;
                        }
                    case Action.SwitchToSaml:
                        {
                            SwitchToSaml(options);
                            break;
                        }
                    case Action.PassFail:
                        {
                            PassFail(options);
                            break;
                        }
                    case Action.UploadAndScan:
                        {
                            UploadAndScan(options);
                            break;
                        }
                    case Action.UploadAndScanByAppId:
                        {
                            UploadAndScanByAppId(options);
                            break;
                        }
                    // Reached for an unset action (0) or any value without a case. PrintException
                    // reports the ParseException as a parsing error.
                    default:
                        {
                            throw new Parser.ParseException(
                                String.Format("Invalid Action: {0}.", options._action));
                        }
                }
            }

            /// <summary>
            /// Values of 2 or less become 2: 1 or -5 give 2, while 10 stays 10. The lock makes the
            /// call wait while Parse is running.
            /// </summary>
            public void SetPollInterval(short minutes)
            {
                lock (this)
                {
                    // 2 minutes is the minimum poll interval.
                    pollInterval = (minutes > 2) ? minutes : (short)2;
                }
            }

            /// <summary>
            /// Takes effect for output written after the call. A null writer silences normal
            /// output, and Parse passes the current writer to the parser settings when it starts.
            /// </summary>
            public void SetOutputWriter(TextWriter outputWriter)
            {
                lock (this)
                {
                    this.outputWriter = outputWriter;
                }
            }

            /// <summary>
            /// A null writer silences error output from ErrorWriteLine; log lines are still
            /// written.
            /// </summary>
            public void SetErrorWriter(TextWriter errorWriter)
            {
                lock (this)
                {
                    this.errorWriter = errorWriter;
                }
            }

            /// <summary>
            /// With true, failures are rethrown to the caller after being printed: composite-flow
            /// failures, rejected input and exceptions caught in Parse. In CSV mode each row's
            /// exception is caught and printed by ParseCsvFile, so only errors outside the rows
            /// reach the caller.
            /// </summary>
            public void ThrowExceptions(bool canThrowExceptions)
            {
                lock (this)
                {
                    this.canThrowExceptions = canThrowExceptions;
                }
            }

            /// <summary>
            /// Parses args into a new Options, opens the log if requested, then runs the CSV batch
            /// or the single action. Every exception is printed, rethrown only when enabled, and
            /// the log is closed in all cases.
            /// </summary>
            public void Parse(String[] args)
            {
                // The lock is held for the whole run, including poll sleeps, so setter calls from
                // other threads block until it ends.
                lock (this)
                {
                    Parser.CommandLineParser parser =
                        new Parser.CommandLineParser();
                    parser.Settings = new Parser.CommandLineParserSettings(outputWriter);

                    Options options = new Options();

                    try
                    {
                        // A false return means the parser rejected the input without an exception;
                        // it becomes one only when ThrowExceptions(true) was set.
                        if (parser.Parse(options, args))
                        {
                            if (options._log_filepath != null)
                            {
                                // The log is opened before dispatch, so the messages of the run,
                                // including every CSV row, are captured.
                                CreateLogWriter(options);
                            }

                            if (options._input_filepath != null)
                            {
                                ParseCsvFile(options, parser);
                            }
                            else
                            {
                                SwitchOptions(options);
                            }
                        }
                        else
                        {
                            ThrowException("Invalid input.");
                        }
                    }
                    catch (Exception e)
                    {
                        PrintException(e);
                        ThrowException(e);
                    }
                    finally
                    {
                        // Runs even after a rethrow, so the log file is closed and the field
                        // cleared on every exit.
                        DisposeLogWriter();
                    }
                }
            }
        }
    }
}
