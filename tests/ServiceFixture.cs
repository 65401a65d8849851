using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Linq;
using Xunit;

namespace Lanbenia.Tests
{
    /// <summary>
    /// Starts the stand-in service on the address that the copied LanneRelommand.exe.config names.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string User = "tester", Password = "pw", ApiId = "tid", ApiKey = "0a1b2c3d4e5f60718293a4b5c6d7e8f9";
        public readonly LanbeniaApi.Service Service;
        public readonly string BaseAddress;

        public ServiceFixture()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanneRelommand.exe.config");
            BaseAddress = XDocument.Load(config).Descendants("add").First(e => (string)e.Attribute("key") == "baseaddress").Attribute("value").Value;
            Service = new LanbeniaApi.Service(new Uri(BaseAddress).Port, User, Password, ApiId, ApiKey);
            Service.Start();
        }

        /// <summary>
        /// The service is left to end with the test process: Mono's HttpListener, closed while the
        /// client's keep-alive connections are open, can throw on a pool thread and end the process.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>The -vuser/-vpassword credentials followed by the given arguments.</summary>
        public static string[] Args(params string[] args)
        {
            return new[] { "-vuser", User, "-vpassword", Password }.Concat(args).ToArray();
        }

        /// <summary>Runs the command line with credentials; returns the output and error text.</summary>
        public static string[] Run(params string[] args)
        {
            return ParserTests.Run(Args(args));
        }

        /// <summary>The value of the first attribute of that name in the text.</summary>
        public static string Attr(string xml, string name)
        {
            Match m = Regex.Match(xml, " " + name + "=\"([^\"]*)\"");
            Assert.True(m.Success, name + " not found in: " + xml);
            return m.Groups[1].Value;
        }

        public static string NewName(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), NewName("lanbenia"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
