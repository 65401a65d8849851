namespace com.lanbenia.apiwrapper.cli.Parser
{
	/// <summary>
	/// An option attribute together with the member that carries it.
	/// </summary>
	internal sealed class AttributeMemberPair<TAttribute, TMember>
	{
		internal TAttribute Left
		{
			get
			{
				return _left;
			}
		}

		internal TMember Right
		{
			get
			{
				return _right;
			}
		}

		internal AttributeMemberPair(TAttribute left, TMember right)
		{
			_left = left;
			_right = right;
		}

		#region Private Members
		private readonly TAttribute _left;
		private readonly TMember _right;
		#endregion
	}
}
