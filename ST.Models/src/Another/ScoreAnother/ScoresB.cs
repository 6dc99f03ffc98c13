/*
 * Groups the per-word int scores pronunciation, prominence and overall with an array of StressB
 * entries. WordB holds one of these as scores.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class ScoresB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _pronunciation;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _prominence;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private StressB[] _stress;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _overall;

		public int pronunciation
		{
			get { return this._pronunciation; }
			set { this._pronunciation = value; }
		}

		public int prominence
		{
			get { return this._prominence; }
			set { this._prominence = value; }
		}

		/// <summary>
		/// stress stays null until assigned, so callers iterating it must check it first.
		/// </summary>
		public StressB[] stress
		{
			get { return this._stress; }
			set { this._stress = value; }
		}

		public int overall
		{
			get { return this._overall; }
			set { this._overall = value; }
		}
	}
}
