using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	/// <summary>
	/// Binds one option attribute to its field on the options object. It sets the field from the
	/// command-line text and carries the state that the parser's rules read and change.
	/// </summary>
	internal sealed class OptionInfo
	{
		#region Data Members
		private readonly CommandLineOptionsBase _options;
		private readonly OptionBaseAttribute _attribute;
		private readonly FieldInfo _member;
		private readonly string _shortName;
		private readonly string _longName;
		private List<string> _arrayValues = new List<string>();
		#endregion

		#region Properties
		internal string ShortName
		{
			get { return _shortName; }
		}

		internal string LongName
		{
			get { return _longName; }
		}

		internal bool IsDefined { get; set; }
		internal bool IsMissingArgument { get; set; }
		internal bool HasInvalidArgument { get; set; }
		internal bool HasIncompatibleArgument { get; set; }
		internal bool HasInvalidPath { get; set; }
		internal bool IsRequired { get; set; }
		internal object[] RequiredBy { get; set; }
		internal object[] OptionalBy { get; set; }

		internal bool HasRequiredBy
		{
			get { return RequiredBy != null; }
		}

		internal bool HasOptionalBy
		{
			get { return OptionalBy != null; }
		}

		internal bool IsInputPath
		{
			get { return _attribute != null && _attribute.InputPath; }
		}

		internal bool IsOutputPath
		{
			get { return _attribute != null && _attribute.OutputPath; }
		}

		internal bool OverridesRules
		{
			get { return _attribute != null && _attribute.OverridesRules; }
		}

		internal string MutuallyExclusiveSet
		{
			get
			{
				var option = _attribute as OptionAttribute;
				return option != null ? option.MutuallyExclusiveSet : null;
			}
		}

		internal string MutuallyInclusiveSet
		{
			get
			{
				var option = _attribute as OptionAttribute;
				return option != null ? option.MutuallyInclusiveSet : null;
			}
		}

		internal Type MemberType
		{
			get { return _member != null ? _member.FieldType : null; }
		}

		internal object MemberValue
		{
			get { return _member != null ? _member.GetValue(_options) : null; }
		}

		internal bool IsBoolean
		{
			get { return MemberType == typeof(bool); }
		}

		internal bool IsArray
		{
			get { return MemberType != null && MemberType.IsArray; }
		}

		internal bool IsAttributeArrayCompatible
		{
			get { return _attribute is OptionArrayAttribute; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Strings are taken as they are, enums by member name ignoring case (so "True" selects
		/// @true), and other types through their invariant-culture conversion. Returns false when
		/// the text does not fit the field.
		/// </summary>
		internal bool SetValue(string value)
		{
			object converted;
			if (!TryConvert(value, MemberType, out converted))
				return false;
			_member.SetValue(_options, converted);
			return true;
		}

		/// <summary>
		/// Sets an array field from one or more values; every value must fit the element type.
		/// When the option appears again in the same command line, its values follow the earlier ones.
		/// </summary>
		internal bool SetArrayValue(IList<string> values)
		{
			if (!IsArray || values == null || values.Count == 0)
				return false;
			values = _arrayValues.Concat(values).ToList();
			Type elementType = MemberType.GetElementType();
			Array array = Array.CreateInstance(elementType, values.Count);
			for (int i = 0; i < values.Count; i++)
			{
				object converted;
				if (!TryConvert(values[i], elementType, out converted))
					return false;
				array.SetValue(converted, i);
			}
			_member.SetValue(_options, array);
			_arrayValues = (List<string>)values;
			return true;
		}

		internal bool SetBooleanValue(bool value)
		{
			if (!IsBoolean)
				return false;
			_member.SetValue(_options, value);
			return true;
		}

		private static bool TryConvert(string value, Type type, out object converted)
		{
			converted = null;
			if (value == null || type == null)
				return false;
			if (type == typeof(string))
			{
				converted = value;
				return true;
			}
			if (type.IsEnum)
			{
				// Only member names are accepted, so a number such as "7" is not a valid value.
				foreach (string name in Enum.GetNames(type))
				{
					if (string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
					{
						converted = Enum.Parse(type, name);
						return true;
					}
				}
				return false;
			}
			try
			{
				converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region Constructors
		internal OptionInfo(CommandLineOptionsBase options, OptionBaseAttribute attribute, FieldInfo member)
		{
			_options = options;
			_attribute = attribute;
			_member = member;
			_shortName = attribute.ShortName;
			_longName = attribute.LongName;
			IsRequired = attribute.Required;
			RequiredBy = attribute.RequiredBy;
			OptionalBy = attribute.OptionalBy;
		}

		/// <summary>
		/// Stands for a name that matches no option, so that it can be reported as unknown.
		/// </summary>
		internal OptionInfo(CommandLineOptionsBase options, string name)
		{
			_options = options;
			_longName = name;
		}
		#endregion
	}
}
