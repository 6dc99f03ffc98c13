/*
 * Pairs one phoneme string with an int pronunciation value and a Span1B position. WordB holds an
 * array of these.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class PhonemeB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Span1B _span;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _phoneme;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _pronunciation;

		/// <summary>
		/// span starts null and must be assigned before its start or end is read.
		/// </summary>
		public Span1B span
		{
			get { return this._span; }
			set { this._span = value; }
		}

		public string phoneme
		{
			get { return this._phoneme; }
			set { this._phoneme = value; }
		}

		public int pronunciation
		{
			get { return this._pronunciation; }
			set { this._pronunciation = value; }
		}
	}
}
