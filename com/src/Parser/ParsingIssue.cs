using System;

namespace com.lanbenia.apiwrapper.cli.Parser
{
	/// <summary>
	/// One error or information entry about a parameter. Two issues are equal when their names
	/// and issue type are equal, so the same problem is reported once.
	/// </summary>
	internal sealed class ParsingIssue
	{
		internal string ShortName
		{
			get
			{
				return _shortName;
			}
		}

		internal string LongName
		{
			get
			{
				return _longName;
			}
		}

		internal ParsingIssueType ParsingIssueType
		{
			get
			{
				return _parsingIssueType;
			}
			set
			{
				_parsingIssueType = value;
			}
		}

		internal ParsingIssue(string shortName, string longName)
		{
			_shortName = shortName;
			_longName = longName;
		}

		public override bool Equals(object obj)
		{
			var other = obj as ParsingIssue;
			return other != null
				&& string.Equals(_shortName, other._shortName)
				&& string.Equals(_longName, other._longName)
				&& _parsingIssueType == other._parsingIssueType;
		}

		public override int GetHashCode()
		{
			return (_shortName ?? string.Empty).GetHashCode()
				^ (_longName ?? string.Empty).GetHashCode()
				^ _parsingIssueType.GetHashCode();
		}

		/// <summary>
		/// Orders issues by long name, then short name, then issue type, so the listing reads
		/// alphabetically.
		/// </summary>
		internal static int Compare(ParsingIssue x, ParsingIssue y)
		{
			int result = string.CompareOrdinal(x.LongName, y.LongName);
			if (result == 0)
				result = string.CompareOrdinal(x.ShortName, y.ShortName);
			if (result == 0)
				result = x.ParsingIssueType.CompareTo(y.ParsingIssueType);
			return result;
		}

		#region Private Members
		private readonly string _shortName;
		private readonly string _longName;
		private ParsingIssueType _parsingIssueType;
		#endregion
	}
}
