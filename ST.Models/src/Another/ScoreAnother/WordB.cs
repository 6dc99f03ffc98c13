/*
 * Describes one word of a ResultB: its text, a SpanB position, a ScoresB, and arrays of
 * Word_PartsB, PhonicB and PhonemeB, with charType and pause as ints. Nested objects and arrays
 * start null, so readers need a null check before descending into span, scores or any array.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class WordB
    {
		/// <summary>
		/// span uses SpanB, while each PhonemeB uses Span1B, so word and phoneme positions are
		/// different types.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SpanB _span;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Word_PartsB[] _wordParts;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _word;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PhonicB[] _phonics;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ScoresB _scores;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _charType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _pause;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PhonemeB[] _phonemes;

		public SpanB span
		{
			get { return this._span; }
			set { this._span = value; }
		}

		public Word_PartsB[] word_parts
		{
			get { return this._wordParts; }
			set { this._wordParts = value; }
		}

		public string word
		{
			get { return this._word; }
			set { this._word = value; }
		}

		public PhonicB[] phonics
		{
			get { return this._phonics; }
			set { this._phonics = value; }
		}

		public ScoresB scores
		{
			get { return this._scores; }
			set { this._scores = value; }
		}

		/// <summary>
		/// charType also appears on each Word_PartsB. The two are separate values, and nothing here
		/// keeps them in step.
		/// </summary>
		public int charType
		{
			get { return this._charType; }
			set { this._charType = value; }
		}

		public int pause
		{
			get { return this._pause; }
			set { this._pause = value; }
		}

		public PhonemeB[] phonemes
		{
			get { return this._phonemes; }
			set { this._phonemes = value; }
		}
	}
}
