/*
 * Describes one stress entry inside ScoresB: the phonetic and spelled forms as strings, plus two
 * ints, stress and ref_stress.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class StressB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _phonetic;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _spell;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _stress;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _refStress;

		public string phonetic
		{
			get { return this._phonetic; }
			set { this._phonetic = value; }
		}

		public string spell
		{
			get { return this._spell; }
			set { this._spell = value; }
		}

		public int stress
		{
			get { return this._stress; }
			set { this._stress = value; }
		}

		/// <summary>
		/// ref_stress is a separate int from stress. Both default to 0, so an unset value cannot be
		/// told apart from a stored 0.
		/// </summary>
		public int ref_stress
		{
			get { return this._refStress; }
			set { this._refStress = value; }
		}
	}
}
