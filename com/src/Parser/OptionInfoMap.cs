using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	/// <summary>
	/// The options of one options object, looked up by short or long name. NameOptionInfoMap
	/// holds each option once, under its long name (or its short name when it has no long one).
	/// </summary>
	internal sealed class OptionInfoMap
	{
		private readonly Dictionary<string, OptionInfo> _nameOptionInfoMap;
		private readonly Dictionary<string, OptionInfo> _shortNameOptionInfoMap;

		internal Dictionary<string, OptionInfo> NameOptionInfoMap
		{
			get { return _nameOptionInfoMap; }
		}

		/// <summary>
		/// Returns null for a name that matches no option.
		/// </summary>
		internal OptionInfo this[string name]
		{
			get
			{
				OptionInfo optionInfo = null;
				if (name != null && !_nameOptionInfoMap.TryGetValue(name, out optionInfo))
					_shortNameOptionInfoMap.TryGetValue(name, out optionInfo);
				return optionInfo;
			}
		}

		private OptionInfoMap(StringComparer comparer)
		{
			_nameOptionInfoMap = new Dictionary<string, OptionInfo>(comparer);
			_shortNameOptionInfoMap = new Dictionary<string, OptionInfo>(comparer);
		}

		/// <summary>
		/// Names are matched exactly, or ignoring case when the settings are not case-sensitive.
		/// </summary>
		internal static OptionInfoMap CreateMap(CommandLineOptionsBase options, CommandLineParserSettings settings)
		{
			Assert.NotNull(options, "options");
			var map = new OptionInfoMap(settings == null || settings.CaseSensitive ?
				StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
			foreach (AttributeMemberPair<OptionBaseAttribute, FieldInfo> pair in
				ReflectionUtil.RetrieveMemberList<OptionBaseAttribute>(options))
			{
				var optionInfo = new OptionInfo(options, pair.Left, pair.Right);
				if (pair.Left.HasLongName)
				{
					map._nameOptionInfoMap[pair.Left.LongName] = optionInfo;
					if (pair.Left.HasShortName)
						map._shortNameOptionInfoMap[pair.Left.ShortName] = optionInfo;
				}
				else if (pair.Left.HasShortName)
				{
					map._nameOptionInfoMap[pair.Left.ShortName] = optionInfo;
				}
			}
			return map;
		}
	}
}
