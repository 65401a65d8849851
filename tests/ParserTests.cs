/*
 * Drives LanbeniaParser in-process with both writers captured, and checks where text lands. Usage
 * and parsing errors go to the output writer, while the error writer stays empty. The assembly
 * attribute makes every test in the assembly run one at a time.
 */
using System;
using System.IO;
using com.lanbenia.apiwrapper.cli;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanbenia.Tests
{
    /// <summary>
    /// The command line as LanneRelommand.Main hands it to LanbeniaParser.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// Returns output text at index 0 and error text at index 1; ServiceFixture.Run reuses this
        /// after prepending credentials.
        /// </summary>
        internal static string[] Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var parser = new LanneRelommand.LanbeniaParser();
            parser.SetOutputWriter(output);
            parser.SetErrorWriter(error);
            parser.Parse(args);
            return new[] { output.ToString(), error.ToString() };
        }

        [Fact]
        public void HelpPrintsTheUsage()
        {
            string[] result = Run("-help");
            Assert.Contains("Usage:", result[0]);
            Assert.Contains("-action", result[0]);
            Assert.Contains("UploadAndScanByAppId", result[0]);
            // Help writes nothing to the error writer.
            Assert.Equal("", result[1]);
        }

        /// <summary>
        /// The first value is the expected message; params gathers the rest of each row into the
        /// argument array.
        /// </summary>
        [Theory]
        [InlineData("-vpassword is required.", "-action", "GetAppList")]
        [InlineData("-appid is required for the selected action.", "-action", "GetAppInfo", "-vuser", "u", "-vpassword", "p")]
        [InlineData("-api1 is mutually exclusive.", "-action", "GetAppList", "-vuser", "u", "-vpassword", "p", "-api1", "dQ==")]
        [InlineData("-action has an invalid argument.", "-action", "NoSuchAction", "-vuser", "u", "-vpassword", "p")]
        [InlineData("-bogus is not a valid parameter.", "-action", "GetAppList", "-vuser", "u", "-vpassword", "p", "-bogus", "x")]
        public void ParsingErrorsAreReportedAndNothingRuns(string expected, params string[] args)
        {
            string[] result = Run(args);
            Assert.Contains("Parsing error(s):", result[0]);
            Assert.Contains(expected, result[0]);
            // Nothing was sent: no request error and no result.
            Assert.Equal("", result[1]);
            // A result would be printed as XML, the text ServiceFixture.Attr reads, so no '<'
            // means no response was printed.
            Assert.DoesNotContain("<", result[0]);
        }
    }
}
