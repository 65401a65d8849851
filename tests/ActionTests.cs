/*
 * Exercises each single-call action of the command-line program end to end against the shared test
 * service. Most tests call Run with action options, then read element 0 of the returned pair as
 * the printed answer and element 1 as the error text. CreateApp and ScannedBuild create the
 * applications and scanned builds the other tests need, and FlowTests also uses ScannedBuild.
 * Names come from NewName, and the one static setting changed here is put back in a finally block.
 * The proxy test runs a separate copy of the program under mono instead of calling Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using com.lanbenia.http;
using Xunit;
using static Lanbenia.Tests.ServiceFixture;

namespace Lanbenia.Tests
{
    /// <summary>
    /// The single-call actions, each group through LanbeniaParser.Parse against the stand-in.
    /// </summary>
    [Collection("service")]
    public class ActionTests
    {
        /// <summary>
        /// Holds the shared service so tests can read its request counters (Unauthorized, Proxied)
        /// and its BaseAddress before and after a call.
        /// </summary>
        private readonly ServiceFixture fixture;

        /// <summary>
        /// xUnit supplies the same fixture instance to every class in the "service" collection.
        /// </summary>
        public ActionTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Creates an application with High criticality plus any extra options, fails the test if
        /// anything reached the error text, and returns the app_id attribute of the answer. Extra
        /// options are appended after the fixed six, so CreateApp(n, "-description", "first")
        /// passes eight arguments.
        /// </summary>
        private static string CreateApp(string name, params string[] more)
        {
            string[] r = Run(Concat(new[] { "-action", "CreateApp", "-appname", name, "-criticality", "High" }, more));
            Assert.Equal("", r[1]);
            return Attr(r[0], "app_id");
        }

        /// <summary>
        /// Builds a new array with a's items first and leaves both inputs unchanged; with a of
        /// length 6 and b of length 2 the result has 8 items and b starts at index 6.
        /// </summary>
        private static string[] Concat(string[] a, string[] b)
        {
            var all = new string[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        /// <summary>An application with one scanned build made of a file with the given text.</summary>
        internal static string[] ScannedBuild(string text, params string[] appOptions)
        {
            // Runs the whole sequence for one scan: a new application, a build at version 1.0, one
            // uploaded file code.jar holding the given text, then a pre-scan. Returns {appId,
            // buildId}, which callers index as [0] and [1].
            string appId = CreateApp(NewName("scanned"), appOptions);
            string file = Path.Combine(TempFolder(), "code.jar");
            File.WriteAllText(file, text);
            string buildId = Attr(Run("-action", "CreateBuild", "-appid", appId, "-version", "1.0")[0], "build_id");
            Run("-action", "UploadFile", "-appid", appId, "-filepath", file);
            // With -autoscan true the scan follows the pre-scan at once, so the answer already
            // shows Results Ready and the build can be used for reports.
            Assert.Contains("Results Ready", Run("-action", "BeginPreScan", "-appid", appId, "-autoscan", "true")[0]);
            return new[] { appId, buildId };
        }

        [Fact]
        public void CredentialsOfEachKindAreAccepted()
        {
            string name = NewName("cred");
            CreateApp(name);
            // -api1/-api2 take the user name and password Base64-encoded, while -vid/-vkey take
            // the API id and key; both calls must list the application created just before.
            string b64User = Convert.ToBase64String(Encoding.UTF8.GetBytes(User));
            string b64Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password));
            Assert.Contains(name, ParserTests.Run("-action", "GetAppList", "-api1", b64User, "-api2", b64Password)[0]);
            Assert.Contains(name, ParserTests.Run("-action", "GetAppList", "-vid", ApiId, "-vkey", ApiKey)[0]);
        }

        [Fact]
        public void WrongCredentialsPrintThe401HelpAndRetriesAreHonoured()
        {
            // The counter is read first because other tests also call the service; only the
            // increase is checked.
            int before = fixture.Service.Unauthorized;
            // One retry on a 401 means the wrong password is sent twice, so the Unauthorized count
            // must rise by exactly 2 (the first try plus one retry).
            WebClient.numberOfRetriesOn401 = 1;
            try
            {
                string[] r = ParserTests.Run("-action", "GetAppList", "-vuser", User, "-vpassword", "wrong");
                Assert.Contains("(401) Unauthorized", r[1]);
                Assert.Contains("1. The login credentials are valid.", r[1]);
            }
            finally
            {
                // The retry count is static, so it is reset to 0 even when an assertion fails, and
                // later tests run with no retries.
                WebClient.numberOfRetriesOn401 = 0;
            }
            Assert.Equal(before + 2, fixture.Service.Unauthorized);
            // A key prefixed with "00" must also be refused with the same 401 message.
            string[] k = ParserTests.Run("-action", "GetAppList", "-vid", ApiId, "-vkey", "00" + ApiKey);
            Assert.Contains("(401) Unauthorized", k[1]);
        }

        /// <summary>
        /// Mono sends requests for a loopback address past any proxy, so this runs a copy of the
        /// program whose baseaddress is a name that only the stand-in's proxy port knows.
        /// </summary>
        [Fact]
        public void ProxyOptionsSendTheRequestsThroughTheProxy()
        {
            // The program and its config are copied into a fresh folder so the base address in
            // that config can be changed without touching the one the other tests use.
            string folder = TempFolder();
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(bin, "LanneRelommand.exe"), Path.Combine(folder, "LanneRelommand.exe"));
            // Each occurrence of the fixture's base address is replaced by a host under .invalid,
            // a name that cannot be resolved directly, so a successful call shows the request went
            // through the proxy.
            File.WriteAllText(Path.Combine(folder, "LanneRelommand.exe.config"),
                File.ReadAllText(Path.Combine(bin, "LanneRelommand.exe.config")).Replace(fixture.BaseAddress, "http://lanbenia-api.invalid/"));
            string name = NewName("proxied");
            // The application is created through the normal base address; the proxied run must
            // then find it in its list.
            CreateApp(name);
            // Proxy traffic goes to the port just after the service's own port, hence port + 1
            // below.
            int port = new Uri(fixture.BaseAddress).Port;
            int before = fixture.Service.Proxied;

            // Proxy user and password are passed as -puser/-ppassword; the Proxied counter must
            // grow by exactly one for this single call.
            string[] through = Mono(folder, Args("-action", "GetAppList", "-phost", "127.0.0.1", "-pport", (port + 1).ToString(), "-puser", "p", "-ppassword", "q"));
            Assert.Contains(name, through[0]);
            Assert.Equal(before + 1, fixture.Service.Proxied);

            // With the proxy set to port 9 on loopback the call must fail with ConnectFailure in
            // the error text; this run passes -api3/-api4 instead of -puser/-ppassword.
            string[] closed = Mono(folder, Args("-action", "GetAppList", "-phost", "127.0.0.1", "-pport", "9", "-api3", "cA==", "-api4", "cQ=="));
            Assert.Contains("ConnectFailure", closed[1]);
        }

        private static string[] Mono(string folder, string[] args)
        {
            // Runs the copied program with mono from its own folder, so it reads the edited config
            // there; arguments are joined with single spaces, so none of them may contain a space.
            var info = new ProcessStartInfo("mono", "LanneRelommand.exe " + string.Join(" ", args))
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process p = Process.Start(info))
            {
                // Both streams are read to the end before WaitForExit, and the pair comes back in
                // the same order as Run's: output, then error.
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return new[] { output, error };
            }
        }

        [Fact]
        public void ApplicationProfilesAreCreatedListedUpdatedAndDeleted()
        {
            string name = NewName("app");
            // The app type is set only at creation; GetAppInfo later shows it kept after the
            // update.
            string appId = CreateApp(name, "-description", "first", "-apptype", "Security");
            Assert.Contains(name, Run("-action", "GetAppList")[0]);
            // The update sets criticality Low and description second and adds one custom field;
            // all of these, plus the type, are then checked as XML attributes.
            Run("-action", "UpdateApp", "-appid", appId, "-criticality", "Low", "-description", "second", "-customfieldname", "Region", "-customfieldvalue", "EU");
            string info = Run("-action", "GetAppInfo", "-appid", appId)[0];
            Assert.Contains("description=\"second\"", info);
            Assert.Contains("business_criticality=\"Low\"", info);
            Assert.Contains("app_type=\"Security\"", info);
            Assert.Contains("name=\"Region\" value=\"EU\"", info);
            // Once deleted, the name must be missing from the application list.
            Run("-action", "DeleteApp", "-appid", appId);
            Assert.DoesNotContain(name, Run("-action", "GetAppList")[0]);
        }

        [Fact]
        public void BuildsAreCreatedReadUpdatedAndDeleted()
        {
            string appId = CreateApp(NewName("builds"));
            // A new build starts as Incomplete, and the stage name InDevelopmentPreAlpha comes
            // back as the display text In Development (pre-Alpha).
            string created = Run("-action", "CreateBuild", "-appid", appId, "-version", "v1", "-lifecyclestage", "InDevelopmentPreAlpha")[0];
            Assert.Contains("status=\"Incomplete\"", created);
            Assert.Contains("lifecycle_stage=\"In Development (pre-Alpha)\"", created);
            string buildId = Attr(created, "build_id");
            // UpdateBuild renames v1 to v1b; GetBuildInfo with only -appid must show the new
            // version.
            Run("-action", "UpdateBuild", "-appid", appId, "-buildid", buildId, "-version", "v1b");
            Assert.Contains("version=\"v1b\"", Run("-action", "GetBuildInfo", "-appid", appId)[0]);
            Assert.Contains("build_id=\"" + buildId + "\"", Run("-action", "GetBuildList", "-appid", appId)[0]);
            // The unscanned build blocks a second one.
            Assert.Contains("cannot be created while build \"v1b\" is not scanned", Run("-action", "CreateBuild", "-appid", appId, "-version", "v2")[1]);
            // DeleteBuild with only -appid removes the unscanned build, after which its id is gone
            // from the list.
            Run("-action", "DeleteBuild", "-appid", appId);
            Assert.DoesNotContain(buildId, Run("-action", "GetBuildList", "-appid", appId)[0]);

            // A separate application gets a scanned build, and GetAppBuilds, given no app id, must
            // report it at version 1.0 with results ready.
            string[] scanned = ScannedBuild("nothing to see");
            string appBuilds = Run("-action", "GetAppBuilds")[0];
            Assert.Contains("build_id=\"" + scanned[1] + "\" version=\"1.0\" results_ready=\"true\"", appBuilds);
        }

        [Fact]
        public void FilesAreUploadedListedAndRemoved()
        {
            string appId = CreateApp(NewName("files"));
            Run("-action", "CreateBuild", "-appid", appId, "-version", "v1");
            string file = Path.Combine(TempFolder(), "a.jar");
            // 200000 zero bytes; the same size must come back in the file list.
            File.WriteAllBytes(file, new byte[200000]);
            // -saveas stores the upload as b.jar, while the progress lines still name the local
            // path a.jar.
            string[] upload = Run("-action", "UploadFile", "-appid", appId, "-filepath", file, "-saveas", "b.jar");
            Assert.Contains("Uploading: " + file, upload[0]);
            Assert.Contains("Uploaded: 100%", upload[0]);
            // In csv form the first row holds the upper-cased attribute names and each file is a
            // row, here ",b.jar,Uploaded,200000" after its file id.
            string list = Run("-action", "GetFileList", "-appid", appId, "-format", "csv")[0];
            Assert.Contains("FILE_ID,FILE_NAME,FILE_STATUS,FILE_SIZE", list);
            Assert.Contains(",b.jar,Uploaded,200000", list);
            // The build holds only b.jar, so the first file_id in the XML list is that file.
            string fileId = Attr(Run("-action", "GetFileList", "-appid", appId)[0], "file_id");
            // RemoveFile answers with the application's remaining file list, which must no longer
            // name b.jar.
            string removed = Run("-action", "RemoveFile", "-appid", appId, "-fileid", fileId)[0];
            Assert.Contains("<filelist app_id=\"" + appId + "\"", removed);
            Assert.DoesNotContain("b.jar", removed);
        }

        [Fact]
        public void PreScanMakesModulesAndTheScanSelectsThem()
        {
            string appId = CreateApp(NewName("scan"));
            string folder = TempFolder();
            // One file with code to scan and one empty file; the empty one must become a module
            // with a fatal error.
            File.WriteAllText(Path.Combine(folder, "ok.jar"), "String password = x;");
            File.WriteAllText(Path.Combine(folder, "empty.jar"), "");
            Run("-action", "CreateBuild", "-appid", appId, "-version", "v1");
            Run("-action", "UploadFile", "-appid", appId, "-filepath", Path.Combine(folder, "ok.jar"));
            Run("-action", "UploadFile", "-appid", appId, "-filepath", Path.Combine(folder, "empty.jar"));
            // Without -autoscan the pre-scan stops at Pre-Scan Success, and the scan has to be
            // started separately.
            Assert.Contains("status=\"Pre-Scan Success\"", Run("-action", "BeginPreScan", "-appid", appId)[0]);
            string modules = Run("-action", "GetPreScanResults", "-appid", appId)[0];
            Assert.Contains("name=\"empty.jar\" app_file_id", modules);
            Assert.Contains("status=\"(Fatal)Empty file\" has_fatal_errors=\"true\"", modules);
            // Attr returns the first id attribute in the module list; only that module is passed
            // to BeginScan, and the scan must end with Results Ready.
            string okModule = Attr(modules, "id");
            Assert.Contains("status=\"Results Ready\"", Run("-action", "BeginScan", "-appid", appId, "-modules", okModule)[0]);
        }

        [Fact]
        public void SandboxesAreCreatedListedUpdatedAndPromoted()
        {
            string appId = CreateApp(NewName("sandbox"));
            // The sandbox id drives the custom field update, the sandbox build, the upload and the
            // pre-scan.
            string sandboxId = Attr(Run("-action", "CreateSandbox", "-appid", appId, "-sandboxname", "feature")[0], "sandbox_id");
            Assert.Contains("sandbox_name=\"feature\"", Run("-action", "GetSandboxList", "-appid", appId)[0]);
            // UpdateSandbox answers with the sandbox, including the new custom field element.
            Assert.Contains("<customfield name=\"Owner\" value=\"Bob\" />", Run("-action", "UpdateSandbox", "-sandboxid", sandboxId, "-customfieldname", "Owner", "-customfieldvalue", "Bob")[0]);
            string file = Path.Combine(TempFolder(), "s.jar");
            File.WriteAllText(file, "x");
            string buildId = Attr(Run("-action", "CreateBuild", "-appid", appId, "-sandboxid", sandboxId, "-version", "s1")[0], "build_id");
            Run("-action", "UploadFile", "-appid", appId, "-sandboxid", sandboxId, "-filepath", file);
            Run("-action", "BeginPreScan", "-appid", appId, "-sandboxid", sandboxId, "-autoscan", "true");
            // A scanned build inside a sandbox is not a build of the application itself, so before
            // promotion GetBuildInfo on the app reports that it has no builds.
            Assert.Contains("Application app_id=" + appId + " has no builds.", Run("-action", "GetBuildInfo", "-appid", appId)[1]);
            // PromoteSandbox needs only the build id; afterwards that same build_id is the
            // application's build.
            Run("-action", "PromoteSandbox", "-buildid", buildId);
            Assert.Contains("build_id=\"" + buildId + "\"", Run("-action", "GetBuildInfo", "-appid", appId)[0]);
        }

        [Fact]
        public void ReportsAreWrittenAsXmlCsvAndPdf()
        {
            // Two lines of code for the scan: the detailed report must hold an Eval Injection
            // finding and a failed policy, and the pdf summary must count two flaws.
            string[] build = ScannedBuild("eval(x)\nString password;");
            string folder = TempFolder();
            string xml = Path.Combine(folder, "d.xml"), csv = Path.Combine(folder, "s.csv"), pdf = Path.Combine(folder, "s.pdf"), third = Path.Combine(folder, "t.pdf");
            // DetailedReport writes the XML to -outputfilepath and prints that path.
            Assert.Contains("Output filepath: " + xml, Run("-action", "DetailedReport", "-buildid", build[1], "-outputfilepath", xml)[0]);
            Assert.Contains("categoryname=\"Eval Injection\"", File.ReadAllText(xml));
            Assert.Contains("policy_compliance_status=\"Did Not Pass\"", File.ReadAllText(xml));
            Run("-action", "SummaryReport", "-buildid", build[1], "-format", "csv", "-outputfilepath", csv);
            Assert.Contains("LEVEL,COUNT", File.ReadAllText(csv));
            // The csv summary is a LEVEL,COUNT header followed by rows; this build must give the
            // row 4,1.
            Assert.Contains("4,1", File.ReadAllText(csv));
            Run("-action", "SummaryReport", "-buildid", build[1], "-format", "pdf", "-outputfilepath", pdf);
            // The pdf is read as text: it must start with the PDF 1.4 header and carry the flaw
            // total.
            Assert.StartsWith("%PDF-1.4", File.ReadAllText(pdf));
            Assert.Contains("total_flaws=2", File.ReadAllText(pdf));
            Run("-action", "ThirdPartyReport", "-buildid", build[1], "-format", "pdf", "-outputfilepath", third);
            Assert.Contains("component: name=code.jar", File.ReadAllText(third));
            Assert.Contains("line=\"2\"", Run("-action", "GetCallStacks", "-buildid", build[1], "-flawid", "2")[0]);
            // Any list in csv: the header row of attribute names, then the values.
            Assert.Contains("VENDOR_ID,VENDOR_NAME", Run("-action", "GetVendorList", "-format", "csv")[0]);
            // A value with a comma or a quote is quoted too.
            string name = NewName("web") + ",\"api\"";
            // For a name such as n,"api" the expected cell is "n,""api""": wrapped in quotes, with
            // each inner quote doubled.
            CreateApp(name);
            Assert.Contains("\"" + name.Replace("\"", "\"\"") + "\"", Run("-action", "GetAppList", "-format", "csv")[0]);
        }

        [Fact]
        public void ListsAreAnswered()
        {
            // Each read-only list must answer with XML elements of its own kind, with the id or
            // name attribute first.
            Assert.Contains("<policy policy_name=", Run("-action", "GetPolicyList")[0]);
            Assert.Contains("<vendor vendor_id=", Run("-action", "GetVendorList")[0]);
            Assert.Contains("<curriculum curriculum_id=", Run("-action", "GetCurriculumList")[0]);
            Assert.Contains("<track track_id=", Run("-action", "GetTrackList")[0]);
        }

        [Fact]
        public void UsersAreCreatedFoundUpdatedAndDeleted()
        {
            string email = NewName("user") + "@example.test";
            // The e-mail address is the user's name: later calls find the user by role plus last
            // name, by -username and by custom id.
            Run("-action", "CreateUser", "-firstname", "Ann", "-lastname", "Lee", "-emailaddress", email, "-roles", "Reviewer");
            Assert.Contains(email, Run("-action", "GetUserList", "-roles", "Reviewer", "-lastname", "Lee")[0]);
            // -newcustomid sets the custom id that GetUserInfo then uses for the lookup.
            Run("-action", "UpdateUser", "-username", email, "-phone", "555", "-newcustomid", email + "-c");
            string info = Run("-action", "GetUserInfo", "-customid", email + "-c")[0];
            Assert.Contains("phone=\"555\"", info);
            // After deletion the address must be missing from the full user list.
            Run("-action", "DeleteUser", "-username", email);
            Assert.DoesNotContain(email, Run("-action", "GetUserList")[0]);
        }

        [Fact]
        public void TeamsAreCreatedListedUpdatedAndDeleted()
        {
            string name = NewName("team");
            // The team starts with the test account as its only member; its team_id drives the
            // later calls.
            string teamId = Attr(Run("-action", "CreateTeam", "-teamname", name, "-members", User)[0], "team_id");
            Assert.Contains(name, Run("-action", "GetTeamList")[0]);
            // The rename answers with the updated team, now named name-2.
            Assert.Contains("team_name=\"" + name + "-2\"", Run("-action", "UpdateTeam", "-teamid", teamId, "-teamname", name + "-2")[0]);
            // Adding an unknown member is refused, with a not-found message in the error text.
            Assert.Contains("User username=nobody was not found.", Run("-action", "UpdateTeam", "-teamid", teamId, "-members", "nobody")[1]);
            Run("-action", "DeleteTeam", "-teamid", teamId);
            Assert.DoesNotContain(name, Run("-action", "GetTeamList")[0]);
        }

        [Fact]
        public void ArcherAndFlawReportsAreGeneratedAndDownloadedByToken()
        {
            string[] build = ScannedBuild("exec(cmd)");
            // exec(cmd) must yield an OS Command Injection finding in the Archer data for
            // last_week.
            Assert.Contains("categoryname=\"OS Command Injection\"", Run("-action", "Archer", "-appid", build[0], "-period", "last_week")[0]);
            // Generating a report returns a token, and the download needs only that token.
            string token = Attr(Run("-action", "GenerateArcherReport", "-appid", build[0])[0], "token");
            Assert.Contains("app_id=\"" + build[0] + "\"", Run("-action", "DownloadArcherReport", "-token", token)[0]);
            string flawToken = Attr(Run("-action", "GenerateFlawReport", "-appidlist", build[0])[0], "token");
            string flaws = Run("-action", "DownloadFlawReport", "-token", flawToken)[0];
            Assert.Contains("<flawreport>", flaws);
            Assert.Contains("build_id=\"" + build[1] + "\"", flaws);
            // DownloadFlawReport does not accept an Archer token, so the two report kinds do not
            // share tokens.
            Assert.Contains("was not found", Run("-action", "DownloadFlawReport", "-token", token)[1]);
        }

        [Fact]
        public void MitigationsAreRecordedAndAnAcceptedOneNoLongerFailsThePolicy()
        {
            string[] build = ScannedBuild("eval(x)");
            string file = Path.Combine(TempFolder(), "d.xml");
            // A first mitigation with action appdesign is only recorded as proposed.
            Run("-action", "UpdateMitigationInfo", "-buildid", build[1], "-flawidlist", "1", "-mitigationaction", "appdesign", "-comment", "by design");
            string info = Run("-action", "GetMitigationInfo", "-buildid", build[1], "-flawidlist", "1")[0];
            Assert.Contains("mitigation_status=\"proposed\"", info);
            Assert.Contains("action=\"appdesign\" comment=\"by design\"", info);
            // Once a mitigation of flaw 1 is accepted, the detailed report of the same build must
            // show the policy as Pass instead of Did Not Pass.
            Run("-action", "UpdateMitigationInfo", "-buildid", build[1], "-flawidlist", "1", "-mitigationaction", "accepted", "-comment", "ok");
            Run("-action", "DetailedReport", "-buildid", build[1], "-outputfilepath", file);
            Assert.Contains("policy_compliance_status=\"Pass\"", File.ReadAllText(file));
        }

        [Fact]
        public void SharedReportsOfAVendorApplicationAreListedAndRead()
        {
            // The first vendor in the list is used; with -vendorid on the application, the scanned
            // build must show up as a shared report.
            string vendorId = Attr(Run("-action", "GetVendorList")[0], "vendor_id");
            string[] build = ScannedBuild("x", "-vendorid", vendorId);
            string sharedId = Attr(Run("-action", "GetSharedReportList", "-appid", build[0])[0], "shared_report_id");
            Assert.Contains("build_id=\"" + build[1] + "\"", Run("-action", "GetSharedReportInfo", "-appid", build[0], "-sharedreportid", sharedId)[0]);
            string folder = TempFolder();
            // SharedReport writes XML by default, and a pdf with -format pdf.
            Run("-action", "SharedReport", "-appid", build[0], "-sharedreportid", sharedId, "-outputfilepath", Path.Combine(folder, "r.xml"));
            Assert.Contains("<detailedreport", File.ReadAllText(Path.Combine(folder, "r.xml")));
            Run("-action", "SharedReport", "-appid", build[0], "-sharedreportid", sharedId, "-format", "pdf", "-outputfilepath", Path.Combine(folder, "r.pdf"));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "r.pdf")));
        }

        [Fact]
        public void AnErrorAnswerIsPrintedAsTheActionsMessage()
        {
            // App id 424242 is not found, so the answer is printed as a message block in the error
            // text and no appinfo reaches the output.
            string[] r = Run("-action", "GetAppInfo", "-appid", "424242");
            Assert.Contains("* Action \"GetAppInfo\" returned the following message:", r[1]);
            Assert.Contains("* Application app_id=424242 was not found.", r[1]);
            Assert.DoesNotContain("<appinfo", r[0]);
        }
    }
}
