/*
 * Holds one result: six int scores, four strings, an array of WarningB and an array of WordB. Each
 * WordB reaches further down to SpanB, ScoresB, StressB, PhonicB and PhonemeB, so a full result is
 * a tree under this object. Every property is a plain get/set with no checks, and the arrays and
 * strings start null.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class ResultB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _rearTone;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _pronunciation;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _resourceVersion;
		/// <summary>
		/// duration is kept as a string, not a number, so any arithmetic on it needs parsing first.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _duration;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _overall;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _rhythm;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private WarningB[] _warning;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _kernelVersion;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _speed;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private WordB[] _words;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _fluency;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _integrity;

		/// <summary>
		/// rear_tone, resource_version and kernel_version use snake_case publicly while their
		/// fields use camelCase. The public spelling is the one callers depend on.
		/// </summary>
		public string rear_tone
		{
			get { return this._rearTone; }
			set { this._rearTone = value; }
		}

		public int pronunciation
		{
			get { return this._pronunciation; }
			set { this._pronunciation = value; }
		}

		public string resource_version
		{
			get { return this._resourceVersion; }
			set { this._resourceVersion = value; }
		}

		public string duration
		{
			get { return this._duration; }
			set { this._duration = value; }
		}

		public int overall
		{
			get { return this._overall; }
			set { this._overall = value; }
		}

		public int rhythm
		{
			get { return this._rhythm; }
			set { this._rhythm = value; }
		}

		/// <summary>
		/// warning starts null and may also be assigned an empty array, so code walking it has to
		/// check before indexing.
		/// </summary>
		public WarningB[] warning
		{
			get { return this._warning; }
			set { this._warning = value; }
		}

		public string kernel_version
		{
			get { return this._kernelVersion; }
			set { this._kernelVersion = value; }
		}

		public int speed
		{
			get { return this._speed; }
			set { this._speed = value; }
		}

		/// <summary>
		/// words likewise starts null, and each WordB inside it carries its own nullable nested
		/// members.
		/// </summary>
		public WordB[] words
		{
			get { return this._words; }
			set { this._words = value; }
		}

		public int fluency
		{
			get { return this._fluency; }
			set { this._fluency = value; }
		}

		public int integrity
		{
			get { return this._integrity; }
			set { this._integrity = value; }
		}
	}
}
