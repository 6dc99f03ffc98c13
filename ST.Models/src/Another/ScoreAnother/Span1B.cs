/*
 * Stores a start and an end as ints for PhonemeB. Nothing checks that start is at most end.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class Span1B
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
