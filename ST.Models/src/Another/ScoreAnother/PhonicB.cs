/*
 * Links a spelling string to an array of phoneme strings and an int overall value. WordB keeps an
 * array of these as phonics.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class PhonicB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _spell;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string[] _phoneme;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _overall;

		public string spell
		{
			get { return this._spell; }
			set { this._spell = value; }
		}

		/// <summary>
		/// The setter stores the array reference, so later changes the caller makes to that array
		/// show through this property.
		/// </summary>
		public string[] phoneme
		{
			get { return this._phoneme; }
			set { this._phoneme = value; }
		}

		public int overall
		{
			get { return this._overall; }
			set { this._overall = value; }
		}
	}
}
