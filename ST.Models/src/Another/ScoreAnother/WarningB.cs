/*
 * Holds an int code and a string message. ResultB keeps an array of these as warning, and both
 * members start as 0 and null.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class WarningB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _code;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _message;

		public int code
		{
			get { return this._code; }
			set { this._code = value; }
		}

		public string message
		{
			get { return this._message; }
			set { this._message = value; }
		}
	}
}
