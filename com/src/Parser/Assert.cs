/*
 * Guard checks for the parser that throw a ParseException, wrapping an argument exception, when a
 * value is null or an option's attribute and field disagree about being an array.
 */
using System;

#pragma warning disable 1591

namespace com.lanbenia.apiwrapper.cli.Parser
{
    internal static class Assert
    {
        /// <summary>
        /// Wraps an ArgumentNullException that names paramName inside a ParseException carrying
        /// Keywords.AssertFailedText.
        /// </summary>
        internal static void NotNull<T>(T value, string paramName) where T : class
        {
            if (value == null)
            {
                throw new ParseException(Keywords.AssertFailedText, new ArgumentNullException(paramName));
            }
        }

        /// <summary>
        /// Fails when the option's attribute is not array compatible; the message names the
        /// option's long name.
        /// </summary>
        internal static void OptionAttributeIsArrayCompatible(OptionInfo option)
        {
            if (!option.IsAttributeArrayCompatible)
            {
                throw new ParseException(
                    new ArgumentException(string.Format("Option attribute is not array compatible: {0}.", option.LongName)));
            }
        }

        /// <summary>
        /// Fails when the attribute is array compatible but the bound field itself is not an array.
        /// </summary>
        internal static void OptionArrayAttributeIsNotBoundToScalar(OptionInfo option)
        {
            if (!option.IsArray && option.IsAttributeArrayCompatible)
            {
                throw new ParseException(
                    new ArgumentException(string.Format("OptionArray attribute is bound to scalar: {0}.", option.LongName)));
            }
        }
    }
}
#pragma warning restore 1591
