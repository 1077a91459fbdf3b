/*
 * Holds a start and an end position as an immutable pair, set once by the constructor and exposed
 * through read-only properties.
 */
namespace EVLENO.Domain.ContentControl.Word
{
	internal class ContentControlRange
	{
		private readonly int _startRange;
		private readonly int _endRange;

		public ContentControlRange(int start, int end)
		{
			this._startRange = start;
			this._endRange = end;
		}

		public int StartRange { get { return this._startRange; } }
		public int EndRange { get { return this._endRange; } }
	}
}
