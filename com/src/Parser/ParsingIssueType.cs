/*
 * Kinds of parsing issue. Each is a distinct power of two from 1 to 512, so values can be combined
 * bitwise.
 */
namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal enum ParsingIssueType
	{
		Required 				= 1,
		Unknown 				= 2,
		RequiredBy 				= 4,
		OptionalBy 				= 8,
		IncompatibleArgument 	= 16,
		MissingArgument 		= 32,
		InvalidArgument 		= 64,
		InvalidPath 			= 128,
		MutualExclusiveness 	= 256,
		MutualInclusiveness 	= 512,
	}
}
