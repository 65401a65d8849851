/*
 * Builds console help text for a CommandLineOptionsBase instance in three buffers: text placed
 * before the option list, the option rows themselves, and text placed after them. GetAllText fills
 * the buffers from the options' parsing error list, parsing info list and reflected option fields,
 * then CompileText joins the heading and the buffers in that order. Labels and message lines are
 * wrapped to LineLength by AppendLineToStringBuilder, and option help is wrapped to the help
 * column by AppendOptionText. The constructor sets defaults, takes the heading from the options
 * and sorts both issue lists. Nothing clears the buffers, so each Get call appends after whatever
 * earlier calls wrote.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

#pragma warning disable 1591
namespace com.lanbenia.apiwrapper.cli.Parser
{
    /// <summary>
    /// Represents a helper class to help build help-text with required formatting.
    /// </summary>
    /// <remarks>
    /// Default format:
    /// 
    /// Heading
    /// [Optional] Errors and info before the options
    /// Option List (Usage)
    /// [Optional] Errors and info after the options
    /// 
    /// Default behavior is testing to make sure the text will fit in 80 char.
    /// This can be changed for different screens using LineLength
    /// </remarks>
    internal sealed class TextBuilder
    {
        /// <summary>
        /// Minimum as well as default line width: the LineLength getter raises any smaller value to
        /// this.
        /// </summary>
        private const int DefaultLineLength = 80;
        private const int BuilderCapacity = 128;
        // appending
        private readonly StringBuilder PreOptionsBuilder;
        /// <summary>
        /// Holds one formatted row per option, with wrapped help text; only AppendOptionText writes
        /// here.
        /// </summary>
        private readonly StringBuilder OptionsBuilder;
        /// <summary>
        /// Receives labels and text whose AppendXBeforeOptions flag is false; CompileText puts it
        /// after the option rows, preceded by a line break.
        /// </summary>
        private readonly StringBuilder PostOptionsBuilder;

        // fields for formatting text
        private CommandLineOptionsBase _options;

        private int _lineLength;
        private string _heading;
        private int _optionsPaddingSpaces;

        //Where to put messages, before options?
        internal bool AdditionalNewLineAfterOption;
        internal bool AddPeriodToHelpText;
        /// <summary>
        /// Route the error or info block to PreOptionsBuilder when true and to PostOptionsBuilder
        /// when false; both default to true.
        /// </summary>
        internal bool AppendErrorsBeforeOptions;
        internal bool AppendInfoBeforeOptions;
        /// <summary>
        /// When true, info entries are laid out as a grid of option names by MakeGroups; when
        /// false, each entry gets its own line with its message text.
        /// </summary>
        internal bool ShowInfoInGroups;

        internal string ErrorLabel;
        internal string InfoLabel;
        internal string UsageLabel;

        private int _errorLeadingSpaces;
        private int _infoLeadingSpaces;
        private int _optionLeadingSpaces;

        /// <summary>
        /// Whether Options.ShortSwitch and Options.LongSwitch are put before names in error lines,
        /// info lines and option rows respectively.
        /// </summary>
        internal bool AddSwitchToError;
        internal bool AddSwitchToInfo;
        internal bool AddSwitchToOption;

        internal CommandLineOptionsBase Options
        {
            get { return _options; }
            set { _options = value; }
        }
        /// <summary>
        /// Values under DefaultLineLength read back as DefaultLineLength: setting 60 yields 80,
        /// setting 100 yields 100.
        /// </summary>
        internal int LineLength
        {
            get { return _lineLength >= DefaultLineLength ? _lineLength : DefaultLineLength; }
            set { _lineLength = value; }
        }
        internal string Heading
        {
            get { return _heading; }
            set { _heading = value; }
        }
        /// <summary>
        /// Negative settings read back as zero; the three leading-space properties below clamp the
        /// same way.
        /// </summary>
        internal int OptionsPaddingSpaces
        {
            get { return _optionsPaddingSpaces > 0 ? _optionsPaddingSpaces : 0; }
            set { _optionsPaddingSpaces = value; }
        }
        internal int ErrorLeadingSpaces
        {
            get
            {
                return _errorLeadingSpaces > 0 ? _errorLeadingSpaces : 0;
            }
            set
            {
                _errorLeadingSpaces = value;
            }
        }
        internal int InfoLeadingSpaces
        {
            get
            {
                return _infoLeadingSpaces > 0 ? _infoLeadingSpaces : 0;
            }
            set
            {
                _infoLeadingSpaces = value;
            }
        }
        internal int OptionLeadingSpaces
        {
            get
            {
                return _optionLeadingSpaces > 0 ? _optionLeadingSpaces : 0;
            }
            set
            {
                _optionLeadingSpaces = value;
            }
        }

        /// <summary>
        /// Order matters: errors, then info, then the usage label all land in PreOptionsBuilder by
        /// default, so they appear in that sequence above the option rows.
        /// </summary>
        internal string GetAllText()
        {
            AppendErrorItems();
            AppendInfoItems();
            AppendOptionsItems();
            return CompileText();
        }
        /// <summary>
        /// Same as GetAllText but without the usage label and the option rows.
        /// </summary>
        internal string GetAllTextSansOptions()
        {
            AppendErrorItems();
            AppendInfoItems();
            return CompileText();
        }

        /// <summary>
        /// Only reads the error list and leaves the buffers untouched. It returns an empty string
        /// when there are no errors; otherwise it returns the label, a CRLF, and one line per
        /// error.
        /// </summary>
        internal string GetOnlyErrorText()
        {
            string errorText = GenerateErrorText();
            if (!string.IsNullOrEmpty(errorText))
            {
                errorText = ErrorLabel + "\r\n" + errorText;
            }
            else
            {
                errorText = string.Empty;
            }
            return errorText;
        }

        /// <summary>
        /// When the error list is empty, nothing is added, not even the label.
        /// </summary>
        private void AppendErrorItems()
        {
            string errorText = GenerateErrorText();
            if (!string.IsNullOrEmpty(errorText))
            {
                bool appendBeforeOption = AppendErrorsBeforeOptions;
                AppendLabel(ErrorLabel, appendBeforeOption);
                AppendNonOptionText(errorText, appendBeforeOption);
            }
        }

        /// <summary>
        /// Each line holds leading spaces, the issue's short and/or long name, then a space and the
        /// text for its type. AppendLine ends every line, the last one included, with a line break.
        /// </summary>
        private string GenerateErrorText()
        {
            var ret = new StringBuilder();
            foreach (ParsingIssue value in Options.ParsingErrorList)
            {
                var sb = new StringBuilder();
                AppendNonOptionParam(sb, value, ErrorLeadingSpaces, AddSwitchToError);
                AppendErrorText(sb, value);
                ret.AppendLine(sb.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Issue types not listed here, such as OptionalBy, add no text after the name.
        /// </summary>
        private void AppendErrorText(StringBuilder errorLine, ParsingIssue parsingError)
        {
            switch (parsingError.ParsingIssueType)
            {
                case ParsingIssueType.Required:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.Required);
                    break;
                case ParsingIssueType.RequiredBy:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.RequiredBy);
                    break;
                case ParsingIssueType.IncompatibleArgument:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.IncompatibleArgument);
                    break;
                case ParsingIssueType.MissingArgument:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.MissingArgument);
                    break;
                case ParsingIssueType.InvalidArgument:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.InvalidArgument);
                    break;
                case ParsingIssueType.InvalidPath:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.InvalidPath);
                    break;
                case ParsingIssueType.MutualExclusiveness:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.MutualExclusiveness);
                    break;
                case ParsingIssueType.MutualInclusiveness:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.MutualInclusiveness);
                    break;
                case ParsingIssueType.Unknown:
                    errorLine.Append(" ");
                    errorLine.Append(Keywords.ParsingIssueText.Unknown);
                    break;
            }
        }

        /// <summary>
        /// ShowInfoInGroups picks the layout; an empty result adds neither label nor text.
        /// </summary>
        private void AppendInfoItems()
        {
            string infoText = ShowInfoInGroups ? GenerateInfoTextGroups() : GenerateInfoText();

            if (!string.IsNullOrEmpty(infoText))
            {
                bool appendBeforeOption = AppendInfoBeforeOptions;
                AppendLabel(InfoLabel, appendBeforeOption);
                AppendNonOptionText(infoText, appendBeforeOption);
            }
        }

        /// <summary>
        /// Column width follows the longest long name among OptionalBy entries; info entries of
        /// other types are ignored here and in MakeGroups.
        /// </summary>
        private string GenerateInfoTextGroups()
        {
            int maxParamLength = 0;
            foreach (ParsingIssue value in Options.ParsingInfoList)
            {
                if (value.LongName != null && value.ParsingIssueType == ParsingIssueType.OptionalBy)
                {
                    int currLength = value.LongName.Length;
                    if (currLength > maxParamLength)
                        maxParamLength = currLength;
                }
            }

            return MakeGroups(Options.ParsingInfoList, maxParamLength);
        }
        private string MakeGroups(IList<ParsingIssue> list, int maxParamLength)
        {
            StringBuilder sb = new StringBuilder();
            // Each column holds the leading spaces, the optional long switch and a name padded to
            // the longest one. For example, 2 leading spaces, no switch and a longest name of 14
            // give a width of 16.
            int individualWidth = InfoLeadingSpaces + (AddSwitchToInfo ? Options.LongSwitch.Length : 0) + maxParamLength;
            // One column of the line is held back: with LineLength 80 and width 16, (80 - 1) / 16
            // gives 4 columns.
            int numberOfGroups = (LineLength - 1) / individualWidth;

            // Builds a composite format such as "{0, -16}{1, -16}{2, -16}{3, -1}". Negative
            // alignment left-aligns each entry and pads it to the column width, and the last
            // column gets width 1, so it adds almost no trailing padding. The next entry's leading
            // spaces separate it from the column before.
            for (int i = 0; i < numberOfGroups; i++)
                sb.Append(string.Format("{{{0}, {1}}}", i, (i != numberOfGroups - 1) ? individualWidth * -1 : -1));
            string outline = sb.ToString();

            StringBuilder ret = new StringBuilder();
            string[] arr = null;
            int count = 0;
            foreach (ParsingIssue parsingInfo in list)
            {
                if (parsingInfo.ParsingIssueType == ParsingIssueType.OptionalBy)
                {
                    // Every row starts with a fresh array, so slots not reached in a short final
                    // row stay null and format as blank columns.
                    if (count % numberOfGroups == 0)
                        arr = new string[numberOfGroups];
                    string paddingSpaces = new string(' ', InfoLeadingSpaces) +
                        (AddSwitchToInfo ? Options.LongSwitch : "");
                    arr[count % numberOfGroups] = paddingSpaces + parsingInfo.LongName;

                    // A row is written once its last column is filled; a partly filled final row
                    // is written after the loop.
                    if (count % numberOfGroups == numberOfGroups - 1)
                        ret.AppendLine(string.Format(outline, arr));
                    count++;
                }
            }
            // A last row that is not full is written after the loop.
            if (count % numberOfGroups != 0)
                ret.AppendLine(string.Format(outline, arr));
            return ret.ToString();
        }

        /// <summary>
        /// Used when ShowInfoInGroups is false: one line per info entry, with names laid out as in
        /// error lines and followed by the OptionalBy text.
        /// </summary>
        private string GenerateInfoText()
        {
            StringBuilder ret = new StringBuilder();
            foreach (ParsingIssue value in Options.ParsingInfoList)
            {
                var sb = new StringBuilder();
                AppendNonOptionParam(sb, value, InfoLeadingSpaces, AddSwitchToInfo);
                AppendInfoText(sb, value);
                ret.AppendLine(sb.ToString());
            }
            return ret.ToString();
        }

        private void AppendInfoText(StringBuilder infoLine, ParsingIssue parsingInfo)
        {
            switch (parsingInfo.ParsingIssueType)
            {
                case ParsingIssueType.OptionalBy:
                    infoLine.Append(" ");
                    infoLine.Append(Keywords.ParsingIssueText.OptionalBy);
                    break;
            }
        }

        /// <summary>
        /// A null or empty label is skipped, so setting ErrorLabel, InfoLabel or UsageLabel to
        /// empty drops that heading line.
        /// </summary>
        private void AppendLabel(string itemLabel, bool appendBeforeOptions)
        {
            if (!string.IsNullOrEmpty(itemLabel))
            {
                if (appendBeforeOptions)
                {
                    AppendLineToStringBuilder(PreOptionsBuilder, itemLabel);
                }
                else
                {
                    AppendLineToStringBuilder(PostOptionsBuilder, itemLabel);
                }
            }
        }

        /// <param name="line">The StringBuilder to which append nonOption text.</param>
        /// <param name="parsingIssue">The parsing issue whose names are appended.</param>
        /// <param name="leadingSpaces">Number of spaces to put before the names.</param>
        /// <param name="addSwitch">Whether to put the switch before each name.</param>
        private void AppendNonOptionParam(StringBuilder line, ParsingIssue parsingIssue,
            int leadingSpaces, bool addSwitch)
        {
            // Produces short/long, each name preceded by its switch when addSwitch is true; when
            // only one name is present, no slash is written.
            line.Append(new string(' ', leadingSpaces));
            if (!string.IsNullOrEmpty(parsingIssue.ShortName))
            {
                if (addSwitch)
                    line.Append(Options.ShortSwitch);
                line.Append(parsingIssue.ShortName);
                if (!string.IsNullOrEmpty(parsingIssue.LongName))
                    line.Append('/');
            }
            if (!string.IsNullOrEmpty(parsingIssue.LongName))
            {
                if (addSwitch)
                    line.Append(Options.LongSwitch);
                line.Append(parsingIssue.LongName);
            }
        }

        /// <summary>
        /// Splits multi-line text so each line is wrapped on its own. Text from GenerateErrorText
        /// ends in a line break, so its last piece is empty and becomes a blank line.
        /// </summary>
        private void AppendNonOptionText(string itemText, bool appendBeforeOptions)
        {
            string[] splits = itemText.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string split in splits)
            {
                if (appendBeforeOptions)
                {
                    AppendLineToStringBuilder(PreOptionsBuilder, split);
                }
                else
                {
                    AppendLineToStringBuilder(PostOptionsBuilder, split);
                }
            }
        }

        private void AppendOptionsItems()
        {
            AppendOptionsText();
        }

        /// <summary>
        /// Options come from reflection already sorted by long name; when there are none, nothing
        /// is written, not even the usage label.
        /// </summary>
        private void AppendOptionsText()
        {
            List<AttributeMemberPair<OptionBaseAttribute, FieldInfo>> optionsList =
                ReflectionUtil.RetrieveMemberList<OptionBaseAttribute>(Options);
            if (optionsList.Count > 0)
            {
                // The usage label always goes before the options, after any error and info text
                // already in that buffer.
                bool appendBeforeOption = true;
                AppendLabel(UsageLabel, appendBeforeOption);
                int maxParamLength = GetMaxParamLength(optionsList);

                // Width left for help text after the name column. For example, with LineLength 80,
                // a longest name of 20, 2 leading spaces and padding of 8, help lines wrap at 50
                // characters.
                int helpTextLength = LineLength - (maxParamLength +
                    OptionLeadingSpaces + OptionsPaddingSpaces);
                foreach (AttributeMemberPair<OptionBaseAttribute, FieldInfo> optionPair in optionsList)
                {
                    AppendOptionText(optionPair, maxParamLength, helpTextLength);
                }
            }
        }

        /// <summary>
        /// Writes one option row: leading spaces, names padded to maxParamLength, padding spaces,
        /// then the help text wrapped to helpTextLength, with continuation lines indented to the
        /// help column. Along the way it rewrites option.HelpText in place, adding prefixes and
        /// consuming wrapped lines.
        /// </summary>
        private void AppendOptionText(AttributeMemberPair<OptionBaseAttribute, FieldInfo> optionPair,
            int maxParamLength, int helpTextLength)
        {
            const char paramDelim = ',';
            OptionsBuilder.Append(new string(' ', OptionLeadingSpaces));
            OptionBaseAttribute option = optionPair.Left;
            FieldInfo member = optionPair.Right;
            var tempBuilder = new StringBuilder(maxParamLength);

            if (option.HasShortName)
            {
                if (AddSwitchToOption)
                    tempBuilder.Append(Options.ShortSwitch);
                tempBuilder.AppendFormat("{0}", option.ShortName);
                if (option.HasLongName)
                    tempBuilder.Append(paramDelim + " ");
            }
            if (option.HasLongName)
            {
                if (AddSwitchToOption)
                    tempBuilder.Append(Options.LongSwitch);
                tempBuilder.AppendFormat("{0}", option.LongName);
            }
            // Padding the name column to the widest name makes every row's help text start at the
            // same column.
            if (tempBuilder.Length < maxParamLength)
                OptionsBuilder.Append(tempBuilder.ToString().PadRight(maxParamLength));
            else
                OptionsBuilder.Append(tempBuilder.ToString());
            OptionsBuilder.Append(new string(' ', OptionsPaddingSpaces));

            // Required options get Keywords.RequiredWord put before their help text, or used as
            // their whole help text when it is empty.
            if (option.Required)
            {
                if (string.IsNullOrEmpty(option.HelpText))
                    option.HelpText = string.Format("{0}", Keywords.RequiredWord);
                else
                    option.HelpText = string.Format("{0} {1}", Keywords.RequiredWord,
                        option.HelpText);
            }
            // For an enum-typed field, the member names are listed sorted after
            // Keywords.EnumNamesText; for other fields GetEnumNames returns null and nothing is
            // added.
            if (option.DisplayEnumOptions)
            {
                string[] names = ReflectionUtil.GetEnumNames(member, true);
                if (names != null)
                {
                    string enumValues = string.Join(", ", names);
                    if (string.IsNullOrEmpty(option.HelpText))
                        option.HelpText = string.Format("{0} {1}", Keywords.EnumNamesText,
                            enumValues);
                    else
                        option.HelpText = string.Format("{0} {1} {2}", option.HelpText,
                            Keywords.EnumNamesText, enumValues);
                }
            }

            if (!string.IsNullOrEmpty(option.HelpText))
            {
                // The period is added after any required prefix and enum list, so it ends the
                // final text.
                if (AddPeriodToHelpText && option.HelpText[option.HelpText.Length - 1] != '.')
                    option.HelpText = string.Format("{0}.", option.HelpText);

                do
                {
                    int currStrOffset = 0;
                    string[] helpWords = option.HelpText.Split(' ');
                    for (int i = 0; i < helpWords.Length; i++)
                    {
                        // A word is taken only if it is strictly shorter than the space left. A
                        // space follows it unless it is the last word or only one column remains,
                        // so currStrOffset counts exactly the characters consumed from the front
                        // of HelpText.
                        if (helpWords[i].Length < helpTextLength - currStrOffset)
                        {
                            OptionsBuilder.Append(helpWords[i]);
                            currStrOffset += helpWords[i].Length;
                            if (helpTextLength - currStrOffset > 1
                                && i != helpWords.Length - 1)
                            {
                                OptionsBuilder.Append(" ");
                                currStrOffset++;
                            }
                        }
                        else if (helpWords[i].Length >= helpTextLength && currStrOffset == 0)
                        {
                            // A single word wider than the whole help column is cut at
                            // helpTextLength, and the rest of it continues on the next line.
                            OptionsBuilder.Append(helpWords[i].Substring(0, helpTextLength));
                            currStrOffset = helpTextLength;
                            break;
                        }
                        else
                        {
                            // The word does not fit, so it starts the next line.
                            break;
                        }
                    }

                    option.HelpText = option.HelpText.Substring(
                        Math.Min(currStrOffset, option.HelpText.Length)).Trim();
                    // Continuation lines are indented so they line up under the first help line.
                    if (option.HelpText.Length > 0)
                    {
                        OptionsBuilder.Append(Environment.NewLine);
                        OptionsBuilder.Append(new string(' ', maxParamLength + OptionLeadingSpaces
                            + OptionsPaddingSpaces));
                    }
                } while (option.HelpText.Length > helpTextLength);
            }
            // Writes the last piece that fits, or the whole text if it never needed wrapping; an
            // empty help text leaves just the line break.
            OptionsBuilder.Append(option.HelpText);
            OptionsBuilder.Append(Environment.NewLine);

            if (AdditionalNewLineAfterOption)
                OptionsBuilder.Append(Environment.NewLine);
        }

        private void AppendLineToStringBuilder(StringBuilder builder, string line)
        {
            AppendLineToStringBuilder(builder, line, LineLength);
        }

        /// <summary>
        /// Same word wrapping as AppendOptionText, without indentation or trimming, used for labels
        /// and message lines. Example with lineLength 10 and "alpha beta gamma": "alpha " is taken,
        /// and "beta" needs 4 of the 4 remaining columns, so it is refused. The first line ends
        /// there, and "beta gamma", 10 characters and so not longer than 10, is appended whole.
        /// </summary>
        private void AppendLineToStringBuilder(StringBuilder builder, string line, int lineLength)
        {
            // A line break separates each new line from content already in the builder.
            if (builder.Length > 0)
                builder.Append(Environment.NewLine);

            do
            {
                int currStrOffset = 0;
                string[] helpWords = line.Split(' ');
                for (int i = 0; i < helpWords.Length; i++)
                {
                    if (helpWords[i].Length < lineLength - currStrOffset)
                    {
                        builder.Append(helpWords[i]);
                        currStrOffset += helpWords[i].Length;
                        if (lineLength - currStrOffset > 1
                            && i != helpWords.Length - 1)
                        {
                            builder.Append(" ");
                            currStrOffset++;
                        }
                    }
                    else if (helpWords[i].Length >= lineLength && currStrOffset == 0)
                    {
                        builder.Append(helpWords[i].Substring(0, lineLength));
                        currStrOffset = lineLength;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }

                line = line.Substring(Math.Min(currStrOffset, line.Length));
                if (line.Length > 0)
                    builder.Append(Environment.NewLine);
            } while (line.Length > lineLength);
            builder.Append(line);
        }

        /// <summary>
        /// Widest name column over all options, measured the same way AppendOptionText writes the
        /// names.
        /// </summary>
        private int GetMaxParamLength(IEnumerable<AttributeMemberPair<OptionBaseAttribute, FieldInfo>> optionList)
        {
            int maxParamLength = 0;
            foreach (AttributeMemberPair<OptionBaseAttribute, FieldInfo> optionPair in optionList)
            {
                OptionBaseAttribute option = optionPair.Left;
                int currParamLength = 0;
                bool hasShort = option.HasShortName;
                bool hasLong = option.HasLongName;
                if (hasShort)
                {
                    currParamLength += option.ShortName.Length;
                    if (AddSwitchToOption)
                        currParamLength += Options.ShortSwitch.Length;
                }
                if (hasLong)
                {
                    currParamLength += option.LongName.Length;
                    if (AddSwitchToOption)
                        currParamLength += Options.LongSwitch.Length;
                }
                // The extra two are for the ", " that AppendOptionText puts between short and long
                // names. For example, short "o" and long "output" without switches measure 1 + 6 +
                // 2 = 9.
                if (hasShort && hasLong)
                    currParamLength += 2;
                maxParamLength = Math.Max(maxParamLength, currParamLength);
            }
            return maxParamLength;
        }

        private int GetLength(string value)
        {
            return (value == null) ? 0 : value.Length;
        }

        private int GetLength(StringBuilder value)
        {
            return (value == null) ? 0 : value.Length;
        }

        /// <summary>
        /// Joins the heading, pre-options text, option rows and post-options text. Line breaks are
        /// added after the heading and the pre-options text and before the post-options text, while
        /// option rows already end with their own.
        /// </summary>
        private string CompileText()
        {
            // Initial capacity is the summed lengths plus a little room for the separators.
            var retBuilder = new StringBuilder(GetLength(Heading) + GetLength(PreOptionsBuilder)
                + GetLength(OptionsBuilder) + GetLength(PostOptionsBuilder) + 10);

            if (!string.IsNullOrEmpty(Heading))
            {
                retBuilder.Append(Heading);
                retBuilder.Append(Environment.NewLine);
            }
            if (PreOptionsBuilder != null && PreOptionsBuilder.Length > 0)
            {
                retBuilder.Append(PreOptionsBuilder.ToString());
                retBuilder.Append(Environment.NewLine);
            }
            if (OptionsBuilder != null && OptionsBuilder.Length > 0)
                retBuilder.Append(OptionsBuilder.ToString());
            if (PostOptionsBuilder != null && PostOptionsBuilder.Length > 0)
            {
                retBuilder.Append(Environment.NewLine);
                retBuilder.Append(PostOptionsBuilder.ToString());
            }
            return retBuilder.ToString();
        }

        /// <summary>
        /// Private, so instances come from CreateInstance. options must not be null, since it is
        /// dereferenced for the heading and both lists.
        /// </summary>
        private TextBuilder(CommandLineOptionsBase options, int lineLength)
        {
            Options = options;
            LineLength = lineLength;

            PreOptionsBuilder = new StringBuilder(BuilderCapacity);
            OptionsBuilder = new StringBuilder(BuilderCapacity);
            PostOptionsBuilder = new StringBuilder(BuilderCapacity);

            //Default formatting/behavior
            AppendErrorsBeforeOptions = true;
            AppendInfoBeforeOptions = true;

            ErrorLabel = Keywords.ErrorsLabel;
            InfoLabel = Keywords.InfoLabel;
            UsageLabel = Keywords.UsageLabel;

            ErrorLeadingSpaces = 2;
            InfoLeadingSpaces = 2;
            OptionLeadingSpaces = 2;

            AddSwitchToError = true;
            AddSwitchToInfo = true;
            AddSwitchToOption = true;

            ShowInfoInGroups = true;

            OptionsPaddingSpaces = 8;
            AdditionalNewLineAfterOption = false;
            AddPeriodToHelpText = true;

            Heading = options.CreateHeading();
            // Both lists are sorted once here with ParsingIssue.Compare, so error and info lines
            // keep that order in all output.
            options.ParsingErrorList.Sort(ParsingIssue.Compare);
            options.ParsingInfoList.Sort(ParsingIssue.Compare);
        }

        /// <param name="options">CommandLineOptionsBase used to create help text.</param>
        internal static TextBuilder CreateInstance(CommandLineOptionsBase options)
        {
            // Uses the 80-column default width.
            return CreateInstance(options, DefaultLineLength);
        }

        /// <param name="options">CommandLineOptionsBase used to create help text.</param>
        /// <param name="lineLength">Maximum length of a line of the help text.</param>        
        internal static TextBuilder CreateInstance(CommandLineOptionsBase options, int lineLength)
        {
            return new TextBuilder(options, lineLength);
        }
    }
}
#pragma warning restore 1591
