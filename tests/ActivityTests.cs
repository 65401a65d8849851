/*
 * Runs the UploadAndScan build activity and its helpers while capturing the console, which serves
 * as the build log. Log swaps Console.Out for a StringWriter, and NewContext builds a
 * CodeActivityContext holding the extensions a build host would add. One test invokes the whole
 * activity through WorkflowInvoker and checks the prefixed log lines. The others call
 * UploadAndScanArgsBuilder and ContextWriter directly with a context, checking the exact argument
 * list, the masking of passwords and how each message is routed.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lanbenia.Activities.Writers;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Xunit;
using static Lanbenia.Tests.ServiceFixture;

namespace Lanbenia.Tests
{
    /// <summary>
    /// The build activity, run as a build host runs it (WorkflowInvoker with the build and the
    /// agent as extensions) on the Workflow Foundation stand-in; its build log is the console.
    /// </summary>
    [Collection("service")]
    public class ActivityTests
    {
        private static string Log(Action action)
        {
            // The original writer is kept and restored in finally, so a failing action does not
            // leave the console redirected for later tests.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>A context with the host's extensions, as the stand-in's WorkflowInvoker makes it.</summary>
        private static CodeActivityContext NewContext(params object[] extensions)
        {
            // The context constructor is not public, so reflection calls it with one argument: the
            // list of extensions.
            return (CodeActivityContext)Activator.CreateInstance(typeof(CodeActivityContext), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { new List<object>(extensions) }, null);
        }

        private static UploadAndScan NewActivity()
        {
            // Base settings shared by the tests; ScanName uses the $(BuildDefinitionName) macro,
            // so for the definition Nightly the scan is named Nightly-1.
            return new UploadAndScan
            {
                ApplicationName = "App",
                CreateApplication = true,
                ScanName = "$(BuildDefinitionName)-1",
                Username = User,
                Password = Password,
                BusinessCriticality = BusinessCriticality.Undefined,
            };
        }

        [Fact]
        public void TheActivityUploadsAndScansAndWritesTheBuildLog()
        {
            string folder = TempFolder(), other = TempFolder();
            File.WriteAllText(Path.Combine(folder, "a.dll"), "a");
            File.WriteAllText(Path.Combine(other, "b.dll"), "b");
            UploadAndScan activity = NewActivity();
            string name = NewName("tfs");
            activity.ApplicationName = name;
            activity.SandboxName = "$(BuildDefinitionName)";
            activity.CreateSandbox = true;
            // Two folders are given, and the file in each must be uploaded.
            activity.Filepath = new[] { folder, other };
            var invoker = new WorkflowInvoker(activity);
            // The build detail supplies the definition name Nightly that the sandbox and scan
            // names expand to.
            invoker.Extensions.Add(new BuildDetail(new BuildDefinition("Nightly", "Project")));
            invoker.Extensions.Add(new Microsoft.TeamFoundation.Build.Client.BuildAgent(folder));

            string log = Log(() => invoker.Invoke());

            Assert.Contains("[warning] \r\n--Begin UploadAndScan--", log);
            Assert.Contains("[message] ", log);
            Assert.Contains("Attempting to create a new application profile with name \"" + name + "\"", log);
            Assert.Contains("Attempting to create a new sandbox with name \"Nightly\".", log);
            Assert.Contains("Attempting to create a new build with name \"Nightly-1\".", log);
            Assert.Contains("Uploading: " + Path.Combine(folder, "a.dll"), log);
            Assert.Contains("Uploading: " + Path.Combine(other, "b.dll"), log);
            Assert.Contains("will be automatically submitted for scanning", log);
            Assert.Contains("[warning] --End UploadAndScan--", log);
            Assert.DoesNotContain("[error]", log);

            activity.Password = "wrong";
            // With a wrong password, a fresh invoker without extensions must log an error line
            // carrying the 401 message.
            string failed = Log(() => new WorkflowInvoker(activity).Invoke());
            Assert.Contains("[error] ", failed);
            Assert.Contains("(401) Unauthorized", failed);
        }

        [Fact]
        public void OptionalArgumentsAreSentOnlyWhenSet()
        {
            var context = NewContext(new BuildDetail(new BuildDefinition("Nightly", "Project")), new Microsoft.TeamFoundation.Build.Client.BuildAgent("/b/$(BuildDefinitionName)"));
            UploadAndScan activity = NewActivity();
            // With no file paths the builder falls back to the agent's build directory plus \bin
            // with the macro expanded, so "/b/$(BuildDefinitionName)" becomes "/b/Nightly\bin".
            activity.Filepath = new string[0];
            string[] args = UploadAndScanArgsBuilder.BuildUploadAndScanArgs(context, activity);
            // Options with no value set are left out, and the expected array fixes the exact order
            // the builder must produce.
            Assert.Equal(new[] { "-action", "UploadAndScan", "-vuser", User, "-vpassword", Password, "-appname", "App",
                "-version", "Nightly-1", "-createprofile", "True", "-autoscan", "True", "-filepath", "/b/Nightly\\bin" }, args);
            // The password is masked in the context once it has been read.
            Assert.Equal("********", context.GetValue(activity.Password));

            activity = NewActivity();
            // IsApiCredential sends the same two values as -vid/-vkey instead of
            // -vuser/-vpassword.
            activity.IsApiCredential = true;
            activity.BusinessCriticality = BusinessCriticality.VeryLow;
            activity.SandboxName = "sb";
            activity.ProxyHost = "127.0.0.1";
            activity.ProxyPassword = "proxy-secret";
            activity.Filepath = new[] { "x", "y" };
            context = NewContext();
            string line = string.Join(" ", UploadAndScanArgsBuilder.BuildUploadAndScanArgs(context, activity));
            Assert.Contains("-vid " + User + " -vkey " + Password + " ", line);
            // Only -ppassword and -phost were set among the proxy options, so -puser and -pport
            // must be absent; the proxy password is masked in the context once read.
            Assert.Contains("-filepath x -filepath y -criticality VeryLow -sandboxname sb -createsandbox False -ppassword proxy-secret -phost 127.0.0.1", line);
            Assert.DoesNotContain("-puser", line);
            Assert.DoesNotContain("-pport", line);
            Assert.Equal("********", context.GetValue(activity.ProxyPassword));
        }

        [Fact]
        public void ContextWriterRoutesErrorsWarningsAndSkippedFiles()
        {
            CodeActivityContext context = NewContext();
            string log = Log(() =>
            {
                new ContextWriter(context, BuildMessageImportance.High).WriteLine("plain");
                new ContextWriter(context, SeverityType.Warning).Write("careful");
                var errors = new ContextWriter(context, BuildMessageImportance.High, SeverityType.Error);
                errors.Write("broken");
                errors.Write("The file x.dll cannot be analyzed.");
            });
            // WriteLine must give the text line followed by an empty message line, and the error
            // writer must send the "cannot be analyzed" text as a warning rather than an error.
            Assert.Equal(string.Join(Environment.NewLine, "[message] plain", "[message] ", "[warning] careful", "[error] broken",
                "[warning] The file x.dll cannot be analyzed.", ""), log);
        }
    }
}
