namespace Lanbenia.Activities.Writers
{
	using System;
	using System.Activities;
	using System.Text;
	using Microsoft.TeamFoundation.Build.Client;
	using Microsoft.TeamFoundation.Build.Workflow.Activities;
	using Microsoft.TeamFoundation.VersionControl.Client;
    using System.Text.RegularExpressions;

    /// <summary>Class used to capture build output.</summary>
    ///
    internal class ContextWriter : System.IO.TextWriter
	{
        /// <summary>Initializes a new instance of the <see cref="ContextWriter" /> class.</summary>
        ///
        /// <param name="context">The code activity context.</param>
        ///
        public ContextWriter(CodeActivityContext context)
            : this(context, BuildMessageImportance.Normal, NoSeverity)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ContextWriter" /> class.</summary>
        ///
        /// <param name="context">The code activity context.</param>
        /// <param name="severity">The severity type.</param>
        ///
        public ContextWriter(CodeActivityContext context, SeverityType severity)
            : this(context, BuildMessageImportance.Normal, severity)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ContextWriter" /> class.</summary>
        ///
        /// <param name="context">The code activity context.</param>
        /// <param name="importance">The build message importance.</param>
        ///
        public ContextWriter(CodeActivityContext context, BuildMessageImportance importance)
            : this(context, importance, NoSeverity)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ContextWriter" /> class.</summary>
        ///
        /// <param name="context">The code activity context.</param>
        /// <param name="importance">The build message importance.</param>
        /// <param name="severity">The severity type.</param>
        ///
        public ContextWriter(CodeActivityContext context, BuildMessageImportance importance, SeverityType severity)
        {
            // Importance and severity are fixed for the writer's lifetime, so each output kind
            // needs its own writer instance.
            _context = context;
            _importance = importance;
            _severity = severity;
        }

        /// <summary>
        /// Gets an System.Text.Encoding object for the output.
        /// </summary>
        ///
        /// <value>The output Encoding.</value>
        ///
        public override Encoding Encoding
        {
            get
            {
                //// Configure to UTF-8.
                return Encoding.UTF8;
            }
        }

        /// <summary>Writes a string to the build agent.</summary>
        ///
        /// <remarks>See parent implementation for additional usage information.</remarks>
        ///
        /// <param name="value">The string to write.</param>
        ///
        public override void Write(string value)
        {
            WriteMultiLineString(value);
        }

        /// <summary>Writes a string followed by a line terminator to the build agent.</summary>
        ///
        /// <remarks>See parent implementation for additional usage information.</remarks>
        ///
        /// <param name="value">The string to write. If value is null, only the line terminator is written.</param>
        ///
        public override void WriteLine(string value)
        {
            //// Parse output into multiple lines as necessary.
            value += Environment.NewLine;
            WriteMultiLineString(value);
        }

        /// <summary>severity value meaning that no severity is set</summary>
        private const SeverityType NoSeverity = (SeverityType)(-1);

        /// <summary>message importance which determines message display in console and log </summary>
        protected readonly BuildMessageImportance _importance = BuildMessageImportance.Normal;

        /// <summary>message severity which determines message grouping in console and log </summary>
        protected readonly SeverityType _severity = NoSeverity;

        /// <summary>context that has reference to message method for write</summary>
        protected readonly CodeActivityContext _context;

        /// <summary>determines multi-line string output as appropriate</summary>
        ///
        /// <param name="value">value to parse</param>
        ///
        private void WriteMultiLineString(string value)
        {
            // A null from Write is dropped. WriteLine never passes null here, because appending
            // NewLine turns null into a bare line terminator.
            if (value == null)
            {
                return;
            }

            // Error output whose text matches "The file ... cannot be analyzed" is routed as
            // warnings instead of errors, so a file the scanner skips does not fail the build. The
            // check covers the whole value, so every line split from it is routed the same way.
            bool isRawWarning = (_severity == SeverityType.Error) && Regex.IsMatch(value, "The file .*? cannot be analyzed", RegexOptions.IgnoreCase);

            // Splitting with StringSplitOptions.None keeps empty entries, so "a\r\nb\r\n" yields
            // three lines and the trailing empty one is also sent to the build log.
            string[] msgAry = value.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            if (msgAry != null)
            {
                // The lock is on the shared type object, so all writers in the process take turns,
                // and lines from concurrent activities stay in order and are never interleaved.
                lock (typeof(ContextWriter))
                {
                    //// output each line as its own string value
                    foreach (string msg in msgAry)
                    {
                        if (!isRawWarning)
                        {
                            WriteSingleLineString(msg);
                        }
                        else
                        {
                            _context.TrackBuildWarning(msg);
                        }

                    }
                }
            }
        }

        /// <summary>wrapper method to write to context</summary>
        ///
        /// <param name="value">value to output</param>
        ///
        private void WriteSingleLineString(string value)
        {
            // Severity wins over importance: with Error or Warning set, the importance value is
            // never used.
            if (_severity == SeverityType.Error)
            {
                _context.TrackBuildError(value);
            }
            else if (_severity == SeverityType.Warning)
            {
                _context.TrackBuildWarning(value);
            }
            else
            {
                // NoSeverity (-1) matches neither Error nor Warning, so writers built without a
                // severity land here as plain messages.
                _context.TrackBuildMessage(value, _importance);
            }
        }
    }
}
