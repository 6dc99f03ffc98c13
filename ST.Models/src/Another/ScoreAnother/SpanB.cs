/*
 * Stores a start and an end as ints for WordB's span. Its shape matches Span1B, but as a separate
 * type one cannot be assigned where the other is expected.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class SpanB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _start;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _end;

		public int start
		{
			get { return this._start; }
			set { this._start = value; }
		}

		public int end
		{
			get { return this._end; }
			set { this._end = value; }
		}
	}
}
