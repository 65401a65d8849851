/*
 * Classifies a parsed command-line item as a parameter, an argument, or neither.
 */
namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal enum ItemKind
	{
		Parameter, Argument, Neither
	}
}
