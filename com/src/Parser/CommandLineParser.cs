/*
 * CommandLineParser.Parse drives parsing of an argument array into a CommandLineOptionsBase, and
 * CommandLineParserSettings supplies its output writer and flags. When a writer is set, Parse
 * first looks for the help switch. It then runs ParseItems, which feeds each non-empty argument to
 * a CLineParser and finally enforces its rules. On help or failure it writes text from a
 * TextBuilder and returns false. Any exception other than a ParseException is wrapped in one
 * before leaving Parse.
 */
using System.IO;
using System;

namespace com.lanbenia.apiwrapper.cli.Parser
{
    internal sealed class CommandLineParserSettings
    {
        internal TextWriter Writer
        {
            get
            {
                return _writer;
            }
            set
            {
                _writer = value;
            }
        }
        internal bool WriteErrorsOnly
        {
            get
            {
                return _writeErrorsOnly;
            }
            set
            {
                _writeErrorsOnly = value;
            }
        }
        internal bool CaseSensitive
        {
            get
            {
                return _caseSensitive;
            }
            set
            {
                _caseSensitive = value;
            }
        }
        internal bool IgnoreUnknownCommands
        {
            get
            {
                return _ignoreUnknownCommands;
            }
            set
            {
                _ignoreUnknownCommands = value;
            }
        }
        #region Constructors
        internal CommandLineParserSettings()
        {
            // The defaults are Console.Out for output, full text rather than errors only,
            // case-sensitive matching and unknown commands not ignored.
            Writer = Console.Out;
            WriteErrorsOnly = false;
            CaseSensitive = true;
            IgnoreUnknownCommands = false;
        }
        /// <summary>
        /// Each overload chains to the parameterless constructor, so any setting it does not take
        /// keeps the default above.
        /// </summary>
        internal CommandLineParserSettings(bool writeErrorsOnly) : this()
        {
            WriteErrorsOnly = writeErrorsOnly;
        }
        internal CommandLineParserSettings(TextWriter  writer) : this()
        {
            Writer = writer;
        }
        internal CommandLineParserSettings(TextWriter  writer, bool writeErrorsOnly) : this()
        {
            Writer = writer;
            WriteErrorsOnly = writeErrorsOnly;
        }
        internal CommandLineParserSettings(bool writeErrorsOnly, bool caseSensitive) : this()
        {
            WriteErrorsOnly = writeErrorsOnly;
            CaseSensitive = caseSensitive;
        }
        internal CommandLineParserSettings(TextWriter  writer, bool writeErrorsOnly, bool caseSensitive) : this()
        {
            Writer = writer;
            WriteErrorsOnly = writeErrorsOnly;
            CaseSensitive = caseSensitive;
        }
        internal CommandLineParserSettings(TextWriter writer, bool writeErrorsOnly, bool caseSensitive,
            bool ignoreUnknownCommands) : this()
        {
            Writer = writer;
            WriteErrorsOnly = writeErrorsOnly;
            CaseSensitive = caseSensitive;
            IgnoreUnknownCommands = ignoreUnknownCommands;
        }
        #endregion
        #region Private Members
        private TextWriter _writer;
        private bool _writeErrorsOnly;
        private bool _caseSensitive;
        private bool _ignoreUnknownCommands;
        #endregion
    }

    internal sealed class CommandLineParser
    {
        internal CommandLineParserSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// This method parses options passed into args and stores the values in options
        /// with the relevant attributes.
        /// </summary>
        /// <param name="arguments">An array containing options that should be parsed, i.e. from Main(string[] args).</param>
        /// <param name="options">The class where the parsed information will be stored in the attributes indicated for members of this class</param>
        /// <returns>true if parsing succeeded, false if there were parsing errors.</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ParseException"/>
        public bool Parse(CommandLineOptionsBase options, string[] arguments)
        {
            // Everything runs inside this try, so a failure from the asserts, from CLineParser or
            // from TextBuilder reaches the caller as a ParseException.
            try
            {
                Assert.NotNull(options, "options");
                Assert.NotNull(arguments, "arguments");

                // With a null writer there is no help check and no text output. The help switch
                // then gets no special handling and the result is just ParseItems.
                if (Settings.Writer != null)
                {
                    bool h;
                    // The || short-circuits, so when the help switch is found ParseItems never
                    // runs and no option values are stored.
                    if ((h = ParseHelp(options, arguments)) || (!ParseItems(options, arguments)))
                    {
                        TextBuilder tb = TextBuilder.CreateInstance(options);
                        // If no TextBuilder is returned, nothing is written, but Parse still
                        // returns false.
                        if (tb != null)
                        {
                            // Full text is written for a help request, or when parsing failed with
                            // no arguments at all. Otherwise WriteErrorsOnly chooses between error
                            // text only and full text without the option list.
                            if(h || (arguments.Length == 0))
                            {
                                Settings.Writer.Write(tb.GetAllText());
                            }
                            else if(Settings.WriteErrorsOnly == true)
                            {
                                Settings.Writer.Write(tb.GetOnlyErrorText());
                            }
                            else
                            {
                                Settings.Writer.Write(tb.GetAllTextSansOptions());
                            }
                            
                        }
                        // A help request also returns false, even though no parsing error
                        // occurred.
                        return false;
                    }
                    return true;
                }

                return ParseItems(options, arguments);
            }
            catch(ParseException e)
            {
                // A ParseException is passed on as it is, not wrapped a second time by the general
                // catch below.
                throw e;
            }
            catch(Exception e)
            {
                throw new ParseException("Generic Parse Exception", e);
            }
        }
        #region Private Members

        private CommandLineParserSettings _settings;

        private bool ParseHelp(CommandLineOptionsBase options, string[] arguments)
        {
            // When CaseSensitive is false, string.Compare is told to ignore case, so the help
            // switch matches in any casing.
            bool exact = _settings.CaseSensitive;
            for(int i = 0; i < arguments.Length; i++)
            {
                // Only a whole argument equal to LongSwitch plus HelpWord matches, and it may
                // appear at any position.
                if (string.Compare(arguments[i], options.LongSwitch + Keywords.HelpWord, !exact) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool ParseItems(CommandLineOptionsBase options, string[] arguments)
        {
            // result records failure, which is the inverse of the value this method returns.
            bool result = false;
            CLineParser cmdLineParser = new CLineParser(options, Settings, arguments);
            
            while (cmdLineParser.MoveNext())
            {
                // Null or empty items are skipped without being parsed.
                if (!string.IsNullOrEmpty(cmdLineParser.Current))
                {
                    ParserState state = cmdLineParser.ParseCurrentItem();
                    // A failure does not stop the loop, so later items are still parsed and can
                    // add their own errors.
                    if (state == ParserState.Failure)
                    {
                        result = true;
                    }
                }
            }
            // The rules are enforced even after item failures, and a false from EnforceRules also
            // marks the parse as failed.
            result |= !cmdLineParser.EnforceRules();

            return !result;
        }

        #endregion

        #region Constructors

        internal CommandLineParser()
        {
            Settings = new CommandLineParserSettings();
        }

        /// <summary>
        /// The settings are stored as given. A null here makes Parse fail on Settings.Writer, and
        /// that failure comes back as a ParseException.
        /// </summary>
        internal CommandLineParser(CommandLineParserSettings settings)
        {
            Settings = settings;
        }

        #endregion
    }
}
