using System.Collections.Generic;
using System.Collections;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal abstract class CommandLineOptionsBase
	{
		// This value should be changed if one wants
		// '/' to be the short and long switch.
		internal string ShortSwitch
		{
			get
			{
				return _shortSwitch;
			}
			set
			{
				_shortSwitch = value;
			}
		}
		// This value should be changed if one wants
		// '/' to be the short and long switch.
		internal string LongSwitch
		{
			get
			{
				return _longSwitch;
			}
			set
			{
				_longSwitch = value;
			}
		}

        internal List<ParsingIssue> ParsingErrorList { get; private set; }
        internal List<ParsingIssue> ParsingInfoList { get; private set; }
        #region Constructors

        protected CommandLineOptionsBase()
        {
            // Both prefixes default to "-", so short and long options share one prefix and help is
            // matched as "-help".
            _shortSwitch = Keywords.ShortSwitch;
            _longSwitch = Keywords.LongSwitch;
            // The lists are created once here behind a private setter, so they are never null on a
            // constructed options object.
            ParsingErrorList = new List<ParsingIssue>();
            ParsingInfoList = new List<ParsingIssue>();
        }

        #endregion

        #region Internal Helper Functions
        /// <summary>
        /// User can override this method and return a heading to be displayed
        /// </summary>
        internal virtual string CreateHeading()
        {
            return null;
        }
        /// <summary>
        /// Override this method and return an IList of short names of options
        /// that need additional, but optional, arguments when used.
        /// </summary>
        internal virtual IList<string> OptionsWithIncompatibleArguments()
        {
            // The base returns null rather than an empty list.
            return null;
        }
        #endregion

        #region Private Members
        private string _shortSwitch;
        private string _longSwitch;
        #endregion
    }
}
