namespace Devart.Common
{
	/// <summary>
	/// Represents a part of a parsed SELECT statement bound to a range of its text.
	/// </summary>
	public class SelectStatementNode
	{
		private bool changed;
		/// <summary>
		/// -1 means not bound to the statement text.
		/// </summary>
		internal int StartIndex = -1;
		internal int EndIndex = -1;

		/// <summary>
		/// Initializes new instance of the SelectStatementNode class.
		/// </summary>
		public SelectStatementNode()
		{
		}

		internal void MarkChanged()
		{
			changed = true;
		}

		internal void ClearChanged()
		{
			changed = false;
		}

		internal void ShiftPositions(int charDifference)
		{
			if (StartIndex != -1)
				StartIndex += charDifference;
			if (EndIndex != -1)
				EndIndex += charDifference;
		}

		internal virtual string ToString(string asKeyword)
		{
			return ToString();
		}

		internal int Length
		{
			get
			{
				if (Current)
					return EndIndex - StartIndex + 1;
				// A changed or unbound node is measured by its rebuilt text rather than the
				// original span.
				return ToString().Length;
			}
		}

		internal bool Current
		{
			get { return !changed && Binded; }
		}

		internal bool Binded
		{
			get { return StartIndex != -1; }
		}

		internal bool Marker
		{
			// A start without an end marks a position in the text with no span yet.
			get { return StartIndex != -1 && EndIndex == -1; }
		}
	}
}
