/*
 * Drives the actions that chain several calls, from UploadAndScan to the csv batch input, end to
 * end through Run. It checks both the progress lines they print and the state they leave in the
 * service. Folder builds a temp tree of files from "path=text" entries, and NewApp makes a fresh
 * application to run against. Some tests reuse ActionTests.ScannedBuild to get a build with
 * results. The assertions match the actions' printed messages word for word, so changing that
 * wording breaks these tests.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Lanbenia.Tests.ServiceFixture;

namespace Lanbenia.Tests
{
    /// <summary>
    /// The actions that chain several calls, through LanbeniaParser.Parse against the stand-in.
    /// </summary>
    [Collection("service")]
    public class FlowTests
    {
        /// <summary>
        /// Each entry is "relative/path=text": the part before = is the path, with its subfolders
        /// created, and the part after is the content; an entry without = gives an empty file. So
        /// "nested/deeper/b.war=y" writes y to nested/deeper/b.war.
        /// </summary>
        private static string Folder(params string[] files)
        {
            string folder = TempFolder();
            foreach (string file in files)
            {
                string[] pathAndText = file.Split('=');
                string path = Path.Combine(folder, pathAndText[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, pathAndText.Length > 1 ? pathAndText[1] : "");
            }
            return folder;
        }

        private static string NewApp()
        {
            // Creates an application with Medium criticality and returns its app_id.
            return Attr(Run("-action", "CreateApp", "-appname", NewName("flow"), "-criticality", "Medium")[0], "app_id");
        }

        [Fact]
        public void UploadAndScanCreatesTheProfileUploadsEveryFileAndLocatesTheProfileNextTime()
        {
            string folder = Folder("a.jar=x", "nested/deeper/b.war=y");
            string name = NewName("uas");
            // -version timestamp is replaced by the current date and time, which the next
            // assertion matches in the form yyyy-MM-dd-HH:mm:ss.
            string[] first = Run("-action", "UploadAndScan", "-appname", name, "-createprofile", "true", "-version", "timestamp", "-filepath", folder);
            Assert.Equal("", first[1]);
            Assert.Contains("Attempting to create a new application profile with name \"" + name + "\"", first[0]);
            Assert.Matches("Attempting to create a new build with name \"\\d{4}-\\d\\d-\\d\\d-\\d\\d:\\d\\d:\\d\\d\"", first[0]);
            Assert.Contains("Uploading: " + Path.Combine(folder, "a.jar"), first[0]);
            // Files in nested subfolders must be uploaded too, not only those at the top level.
            Assert.Contains("Uploading: " + Path.Combine(folder, "nested", "deeper", "b.war"), first[0]);
            Assert.Contains("will be automatically submitted for scanning", first[0]);

            // The upper-cased name must find the existing profile, so the lookup ignores case and
            // no second profile is created.
            string[] second = Run("-action", "UploadAndScan", "-appname", name.ToUpperInvariant(), "-createprofile", "true", "-version", "v2", "-filepath", folder);
            Assert.Contains("Application profile \"" + name.ToUpperInvariant() + "\" (appid=", second[0]);
            Assert.DoesNotContain("Attempting to create a new application profile", second[0]);
            Assert.Contains("build \"v2\" will be automatically submitted", second[0]);

            // With -createprofile false and no such profile, the action stops with an error.
            string[] missing = Run("-action", "UploadAndScan", "-appname", NewName("absent"), "-createprofile", "false", "-version", "v1", "-filepath", folder);
            Assert.Contains("An app_id could not be located for application profile", missing[1]);
        }

        [Fact]
        public void SandboxIsCreatedThenFoundByNameOrIdAndMatchingFilesAreRenamed()
        {
            string appId = NewApp();
            string folder = Folder("core-1.2.jar=a", "web-app.war=b", "plain.jar=c");
            // Pattern *-*.jar with replacement $2-$1.jar swaps the two wildcard parts:
            // core-1.2.jar gives $1=core and $2=1.2 and is saved as 1.2-core.jar. web-app.war does
            // not end in .jar and plain.jar has no dash, so neither is renamed.
            string[] created = Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "s1", "-filepath", folder,
                "-sandboxname", "dev", "-createsandbox", "true", "-pattern", "*-*.jar", "-replacement", "$2-$1.jar");
            Assert.Contains("Attempting to create a new sandbox with name \"dev\".", created[0]);
            Assert.Contains("\"core-1.2.jar\" will be saved as \"1.2-core.jar\".", created[0]);
            Assert.DoesNotContain("\"web-app.war\" will be saved", created[0]);
            Assert.DoesNotContain("\"plain.jar\" will be saved", created[0]);
            Assert.Contains("sandbox \"dev\" build \"s1\" will be automatically submitted", created[0]);
            string sandboxId = Attr(Run("-action", "GetSandboxList", "-appid", appId)[0], "sandbox_id");
            // The file list must show the renamed file, and unmatched files under their own names.
            string files = Run("-action", "GetFileList", "-appid", appId, "-sandboxid", sandboxId)[0];
            Assert.Contains("file_name=\"1.2-core.jar\"", files);
            Assert.Contains("file_name=\"web-app.war\"", files);

            // The sandbox lookup by name ignores case: DEV finds dev, and no new sandbox is made.
            string byName = Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "s2", "-filepath", folder, "-sandboxname", "DEV", "-createsandbox", "true")[0];
            Assert.Contains("Sandbox \"DEV\" (sandboxid=" + sandboxId + ") was located.", byName);
            Assert.DoesNotContain("Attempting to create a new sandbox", byName);
            // Found by id, the message shows the sandbox's stored name dev.
            string byId = Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "s3", "-filepath", folder, "-sandboxid", sandboxId)[0];
            Assert.Contains("Sandbox \"dev\" (sandboxid=" + sandboxId + ") was located.", byId);
            Assert.Contains("A sandbox could not be located for sandboxid=\"999999\".",
                Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "s4", "-filepath", folder, "-sandboxid", "999999")[1]);
        }

        [Fact]
        public void IncludeAndExcludePatternsSelectTheModulesThatAreScanned()
        {
            string appId = NewApp();
            string folder = Folder("core-1.jar=password", "lib-a.jar=a", "lib-x.jar=x", "libs-b.jar=b", "empty.dll");
            // Include patterns are comma-separated, with the spaces around them ignored. ? matches
            // one character, so libs-b.jar is left out, and the exclude list removes lib-x.jar
            // even though it matches lib-?.jar. empty.dll must be reported as a module with a
            // fatal error.
            string[] r = Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "m1", "-filepath", folder,
                "-include", "core* , lib-?.jar", "-exclude", "lib-x.jar");
            Assert.Contains("There is 1 module with fatal errors:", r[0]);
            Assert.Contains("Module Name: empty.dll", r[0]);
            // Only the text after the selection heading is checked, so names printed earlier in
            // the module listing do not count.
            string selection = r[0].Substring(r[0].IndexOf("will be selected to be individually scanned"));
            Assert.Contains("Module Name: core-1.jar", selection);
            Assert.Contains("Module Name: lib-a.jar", selection);
            Assert.DoesNotContain("lib-x.jar", selection);
            Assert.DoesNotContain("libs-b.jar", selection);
            Assert.Contains("successfully submitted for scanning.", r[0]);
            string buildId = Attr(Run("-action", "GetBuildInfo", "-appid", appId)[0], "build_id");
            string report = Path.Combine(TempFolder(), "r.xml");
            Run("-action", "DetailedReport", "-buildid", buildId, "-outputfilepath", report);
            // The detailed report of the build must list exactly the two selected modules.
            Assert.Contains("modules=\"core-1.jar,lib-a.jar\"", File.ReadAllText(report));

            // With -autoscan false and no patterns, all the top level modules are scanned.
            string[] all = Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "m2", "-filepath", folder, "-autoscan", "false");
            Assert.Contains("All the top level modules.", all[0]);
            // That scan must still complete, leaving the latest build at Results Ready.
            Assert.Contains("status=\"Results Ready\"", Run("-action", "GetBuildInfo", "-appid", appId)[0]);
        }

        [Fact]
        public void AnUnscannedBuildOrAnUnknownAppIdStopsUploadAndScanByAppId()
        {
            string appId = NewApp();
            // An unscanned build left open blocks the next upload and scan with the in-progress
            // message.
            Run("-action", "CreateBuild", "-appid", appId, "-version", "open");
            string folder = Folder("a.jar=x");
            Assert.Contains("* A scan is in progress or has failed to complete successfully.",
                Run("-action", "UploadAndScanByAppId", "-appid", appId, "-version", "next", "-filepath", folder)[1]);
            // An unknown app id must also stop the action, with its own message in the error text.
            Assert.Contains("An application profile could not be located for appid=\"999999\".",
                Run("-action", "UploadAndScanByAppId", "-appid", "999999", "-version", "next", "-filepath", folder)[1]);
        }

        [Fact]
        public void PassFailPrintsTheLatestBuildsResult()
        {
            string[] build = ActionTests.ScannedBuild("eval(x)");
            string name = Attr(Run("-action", "GetAppInfo", "-appid", build[0])[0], "app_name");
            // PassFail finds the application by name and prints a csv header and one quoted row:
            // submitter, name, version 1.0 and Did Not Pass for the eval(x) build.
            string output = Run("-action", "PassFail", "-appname", name)[0];
            Assert.Contains("SUBMITTER,APPLICATION,VERSION,PASSFAIL", output);
            Assert.Contains("\"" + User + "\",\"" + name + "\",\"1.0\",\"Did Not Pass\"", output);
            // An unknown name is reported in the output, not in the error text.
            Assert.Contains("Application profile \"nowhere\" could not be located.", Run("-action", "PassFail", "-appname", "nowhere")[0]);
        }

        [Fact]
        public void AllDetailedReportsWritesAFilePerScannedBuild()
        {
            string[] build = ActionTests.ScannedBuild("x");
            // The out subfolder does not exist yet, so the action has to create it.
            string folder = Path.Combine(TempFolder(), "out");
            Run("-action", "AllDetailedReports", "-outputfolderpath", folder);
            Run("-action", "AllDetailedReports", "-outputfolderpath", folder, "-format", "pdf");
            // Both runs write into the same folder, one file per format, each named appId.buildId
            // plus the format's extension.
            string file = Path.Combine(folder, build[0] + "." + build[1]);
            Assert.Contains("<detailedreport", File.ReadAllText(file + ".xml"));
            Assert.StartsWith("%PDF", File.ReadAllText(file + ".pdf"));
        }

        [Fact]
        public void SwitchToSamlSwitchesAUserOnce()
        {
            string email = NewName("saml") + "@example.test";
            Run("-action", "CreateUser", "-firstname", "Sam", "-lastname", "Lee", "-emailaddress", email, "-roles", "Reviewer");
            // The first switch succeeds and the second reports that the user already uses SAML; an
            // API account and an unknown user are refused, each with its own message in the
            // output.
            Assert.Contains("User \"" + email + "\" switched to SAML.", Run("-action", "SwitchToSaml", "-username", email)[0]);
            Assert.Contains("User \"" + email + "\" already uses SAML.", Run("-action", "SwitchToSaml", "-username", email)[0]);
            Assert.Contains("API user \"" + ApiId + "\" cannot use SAML.", Run("-action", "SwitchToSaml", "-username", ApiId)[0]);
            Assert.Contains("User list does not contain user \"ghost\".", Run("-action", "SwitchToSaml", "-username", "ghost")[0]);
        }

        [Fact]
        public void EachCsvRowRunsAsACommandAndTheLogGetsTheSameLines()
        {
            string name = NewName("batch");
            string folder = TempFolder();
            string csv = Path.Combine(folder, "rows.csv"), log = Path.Combine(folder, "run.log");
            // The header row names the options without their dash. Row 1 holds a quoted app name
            // containing a comma and a description with doubled quotes; row 2 leaves the app id
            // empty; row 3 has one cell fewer than the header.
            File.WriteAllLines(csv, new[]
            {
                "action,vuser,vpassword,appname,criticality,description",
                string.Format("CreateApp,{0},{1},\"{2}, one\",High,\"said \"\"hi\"\"\"", User, Password, name),
                string.Format("GetAppInfo,{0},{1},,,", User, Password),
                string.Format("CreateApp,{0},{1},{2} two,Low", User, Password, name),
            });
            string[] r = ParserTests.Run("-inputfilepath", csv, "-logfilepath", log);
            // The output counts commands as n/total, here 3/3 for the last row.
            Assert.Contains("Command:\t3/3", r[0]);
            // The csv quoting is undone: the name keeps its comma and the description becomes said
            // "hi", escaped as &quot; in the XML answer.
            Assert.Contains("app_name=\"" + name + ", one\" description=\"said &quot;hi&quot;\"", r[0]);
            // Row 2 fails because no app_id is given, but the next row still runs.
            Assert.Contains("* app_id is required.", r[1]);
            // The missing description cell keeps the earlier row's value.
            Assert.Contains("app_name=\"" + name + " two\" description=\"said &quot;hi&quot;\" business_criticality=\"Low\"", r[0]);
            string logText = File.ReadAllText(log);
            // The log file begins with a line of 80 dashes and repeats the command counter and the
            // error lines.
            Assert.StartsWith(new string('-', 80), logText);
            Assert.Contains("Command:\t2/3", logText);
            Assert.Contains("* app_id is required.", logText);
        }
    }
}
