/*
 * Holds the fixed text used by the command-line parser. It covers the switch prefixes, the markers
 * for required values and help, and the labels for error, optional-parameter and usage output. It
 * also holds the sentence endings used to describe parsing issues.
 */
using System;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal static class Keywords
	{
		internal const string ShortSwitch = "-";
		/// <summary>
		/// Same text as ShortSwitch, so both prefixes are a single dash.
		/// </summary>
		internal const string LongSwitch = "-";
		internal const string RequiredWord = "<Required>";
		internal const string HelpWord = "help";

		internal const string ErrorsLabel = "Parsing error(s):";
		internal const string InfoLabel = "The following parameters are optional for the selected action:";
		internal const string UsageLabel = "Usage:";
		internal const string EnumNamesText = "Must be one of the following:";
		internal const string ParserExceptionText = "Generic Parse Exception.";
		internal const string AssertFailedText = "Assert Failed.";

		/// <summary>
		/// Its ten constants carry the same names as the ten ParsingIssueType members, and each
		/// text reads as the end of a sentence about a parameter.
		/// </summary>
		internal static class ParsingIssueText
		{
			internal const string Required = "is required.";
			internal const string RequiredBy = "is required for the selected action.";
			internal const string OptionalBy = "";
			internal const string Unknown = "is not a valid parameter.";
			internal const string IncompatibleArgument = "has an incompatible argument.";
			internal const string MissingArgument = "is missing an argument.";
			internal const string InvalidArgument = "has an invalid argument.";
			internal const string InvalidPath = "does not represent a valid path.";
			internal const string MutualExclusiveness = "is mutually exclusive.";
			internal const string MutualInclusiveness = "is required.";
		}
	}
}
