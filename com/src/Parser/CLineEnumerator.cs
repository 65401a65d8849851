/*
 * Walks a fixed array of command-line arguments with a cursor that starts before the first
 * element. The cursor can step forward, step back and peek at the following element, and any read
 * outside the array raises ParseException.
 */
using System;

namespace com.lanbenia.apiwrapper.cli.Parser {
    internal sealed class CLineEnumerator {

		#region Data Members

        private string[] _arguments;
        private int _index;
        private int _endIndex;
		#endregion

		#region Properties

		private string[] Arguments {
			get { return _arguments; }
			set { _arguments = value; }
		}
		
		private int Index {
			get { return _index; }
			set { _index = value; }
		}
		
		private int EndIndex {
			get { return _endIndex; }
			set { _endIndex = value; }
		}
		#endregion
		
		
		#region Methods and Operators

		internal string Current {
			get {
				// Index -1 means MoveNext has not run since construction or Reset; Index equal to
				// EndIndex means the cursor ran past the end.
				if (Index == -1) throw new ParseException(new InvalidOperationException());
				if (Index >= EndIndex) throw new ParseException(new InvalidOperationException());
				return Arguments[Index];
			}
		}

		internal string Next {
			get {
				if (Index == -1) throw new ParseException(new InvalidOperationException());
				if (Index >= EndIndex) throw new ParseException(new InvalidOperationException());
				// Peeking beyond the final element yields null instead of throwing.
				if (IsLast) return null;
				return Arguments[Index + 1];
			}
		}

		internal bool IsLast {
			get {
				return (Index == (EndIndex - 1));
			}
		}
		
		internal bool MovePrevious() {
			// Stepping back from the first element, or from before it, throws; from the
			// past-the-end position it lands on the last element.
			if (Index <= 0) throw new ParseException(new InvalidOperationException());
			if (Index <= EndIndex) Index--;
			return (Index <= EndIndex);
		}

		internal bool MoveNext() {
			// The cursor stops at EndIndex, so for an empty array the first call leaves Index at 0
			// and returns false.
			if (Index < EndIndex) Index++;
			return (Index < EndIndex);
		}

		internal void Reset() {
			Index = -1;
		}
		#endregion


		internal CLineEnumerator(string[] arguments) {
			Assert.NotNull(arguments, "value");
			Index = -1;
			EndIndex = arguments.Length;
			Arguments = arguments;
		}
	}
}
