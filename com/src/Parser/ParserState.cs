/*
 * Outcomes of a parser step, numbered as distinct powers of two like flag bits.
 */
namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal enum ParserState
	{
		Success 			= 1,
		Failure 			= 2,
		MoveOnNextElement 	= 4,
		NotAParameter		= 8,
	}
}
