/*
 * ParseException is the single exception type the parser raises. Its constructors fall back to
 * Keywords.ParserExceptionText when no message is given and can carry an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace com.lanbenia.apiwrapper.cli.Parser
{
    [Serializable()]
    internal sealed class ParseException : Exception
    {
        internal ParseException() : base(Keywords.ParserExceptionText) { }
        internal ParseException(string message) : base(message) { }
        internal ParseException(Exception innerException) : base(Keywords.ParserExceptionText, innerException) { }
        internal ParseException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// This constructor rebuilds the exception from serialized data, to match the Serializable
        /// attribute.
        /// </summary>
        internal ParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
