using System;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	/// <summary>
	/// Marks a field of a CommandLineOptionsBase as a command-line option. Options that name the
	/// same rule in MutuallyExclusiveSet may not be given together; options that name the same
	/// rule in MutuallyInclusiveSet must be given together. Both take comma-separated rule names.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	internal class OptionAttribute : OptionBaseAttribute
	{
		internal OptionAttribute(string shortName, string longName)
		{
			ShortName = shortName;
			LongName = longName;
		}

		public OptionAttribute(string longName) : this(null, longName) { }

		public string MutuallyExclusiveSet
		{
			get
			{
				return _mutuallyExclusiveSet;
			}
			set
			{
				_mutuallyExclusiveSet = value;
			}
		}

		public string MutuallyInclusiveSet
		{
			get
			{
				return _mutuallyInclusiveSet;
			}
			set
			{
				_mutuallyInclusiveSet = value;
			}
		}

		#region Private Members
		private string _mutuallyExclusiveSet;
		private string _mutuallyInclusiveSet;
		#endregion
	}
}
