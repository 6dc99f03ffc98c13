/*
 * Holds one piece of a word as a string plus an int charType. WordB keeps these in word_parts, and
 * nothing here ties this charType to WordB's.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class Word_PartsB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _part;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _charType;

		public string part
		{
			get { return this._part; }
			set { this._part = value; }
		}

		public int charType
		{
			get { return this._charType; }
			set { this._charType = value; }
		}
	}
}
