/*
 * OptionBaseAttribute is an abstract attribute that holds the metadata for one command-line
 * option. That metadata covers its short and long names, whether it is required, the objects that
 * require it or make it optional, path and parse-once flags, help text and a custom default value.
 * Every property is a plain get/set over its own field, except ShortName, which checks its length.
 * OptionArrayAttribute and OptionListAttribute derive from OptionAttribute. OptionListAttribute
 * adds a separator character.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	internal abstract class OptionBaseAttribute : Attribute
	{
		internal string ShortName
		{
			get
			{
				return _shortName;
			}
			set
			{
                // Null and single-character names pass, and so does the empty string. A longer
                // name throws a ParseException wrapping an ArgumentException, so it surfaces as
                // the parser's own exception type.
                if (value != null && value.Length > 1)
                {
                    throw new ParseException(new ArgumentException("ShortName length must be 1 character or null."));
                }
				_shortName = value;
			}
		}

        internal string LongName
        {
            get
            {
                return _longName;
            }
            set
            {
                _longName = value;
            }
        }

		public bool Required
		{
			get
			{
				return _required;
			}
			set
			{
				_required = value;
			}
		}

		public object[] RequiredBy
		{
			get
			{
				return _requiredBy;
			}
			set
			{
				_requiredBy = value;
			}
		}

		public object[] OptionalBy
		{
			get
			{
				return _optionalBy;
			}
			set
			{
				_optionalBy = value;
			}
		}

		public bool InputPath
		{
			get
			{
				return _inputPath;
			}
			set
			{
				_inputPath = value;
			}
		}

		public bool OutputPath
		{
			get
			{
				return _outputPath;
			}
			set
			{
				_outputPath = value;
			}
		}

		public bool ParseOnce
		{
			get
			{
				return _parseOnce;
			}
			set
			{
				_parseOnce = value;
			}
		}

		public bool OverridesRules
		{
			get
			{
				return _overridesRules;
			}
			set
			{
				_overridesRules = value;
			}
		}

		public string HelpText
		{
			get
			{
				return _helpText;
			}
			set
			{
				_helpText = value;
			}
		}

		public bool DisplayEnumOptions
		{
			get
			{
				return _displayEnumOptions;
			}
			set
			{
				_displayEnumOptions = value;
			}
		}

		public object CustomDefaultValue
		{
			get
			{
				return _customDefaultValue;
			}
			set
			{
				_customDefaultValue = value;
			}
		}

		#region Private Members
		private string _shortName;
		private string _longName;
		private bool _required;
		private object[] _requiredBy;
		private object[] _optionalBy;
		private bool _inputPath;
		private bool _outputPath;
		private bool _parseOnce;
		private bool _overridesRules;
		private string _helpText;
		private bool _displayEnumOptions;
		private object _customDefaultValue;
        #endregion

		#region Internal Helper Members
		internal bool HasShortName
		{
            get
            {
                // An empty short name passes the setter's check but still counts as absent here,
                // the same as null.
                return !string.IsNullOrEmpty(_shortName);
            }
		}
		internal bool HasLongName
		{
            get
            {
                // LongName has no length check, so any non-empty string, even one character long,
                // counts as a long name.
                return !string.IsNullOrEmpty(LongName);
            }
		}
        #endregion
	}

	internal sealed class OptionArrayAttribute : OptionAttribute
	{
		internal OptionArrayAttribute(string shortName, string longName) : base(shortName, longName) { }

		public OptionArrayAttribute(string longName) : base(longName) { }
	}

	internal sealed class OptionListAttribute : OptionAttribute
	{
		internal OptionListAttribute(string shortName, string longName) : base(shortName, longName)
		{
			// The separator defaults to a space here, and the single-argument constructor inherits
			// it because it chains through this overload.
			Separator = ' ';
		}

		public OptionListAttribute(string longName) : this(null, longName) { }

		/// <summary>
		/// This overload goes straight to the base constructor, so it skips the space default and
		/// keeps the caller's separator.
		/// </summary>
		public OptionListAttribute(string longName, char separator) : base(longName)
		{
			Separator = separator;
		}

		public char Separator
		{
			get
			{
				return _separator;
			}
			set
			{
				_separator = value;
			}
		}
		/// <summary>
		/// The separator stays '\0' unless a constructor or the setter assigns it.
		/// </summary>
		private char _separator;
	}
}
