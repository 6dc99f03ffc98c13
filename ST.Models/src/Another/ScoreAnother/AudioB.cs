/*
 * Holds the audio settings that ParamsB carries as its audio member: five int values and two
 * strings, each a direct get/set over a private field. No range or consistency check is made, so
 * the ints read 0 and the strings read null until set.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class AudioB
    {
		/// <summary>
		/// Every backing field here is hidden from debugger variable windows, and the public
		/// properties expose the same values.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _sampleRate;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _quality;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _complexity;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _sampleBytes;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _audioType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _channel;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _compress;

		public int sampleRate
		{
			get { return this._sampleRate; }
			set { this._sampleRate = value; }
		}

		public int quality
		{
			get { return this._quality; }
			set { this._quality = value; }
		}

		public int complexity
		{
			get { return this._complexity; }
			set { this._complexity = value; }
		}

		public int sampleBytes
		{
			get { return this._sampleBytes; }
			set { this._sampleBytes = value; }
		}

		/// <summary>
		/// audioType is a free string, and nothing here limits it to a fixed set of values.
		/// </summary>
		public string audioType
		{
			get { return this._audioType; }
			set { this._audioType = value; }
		}

		public int channel
		{
			get { return this._channel; }
			set { this._channel = value; }
		}

		/// <summary>
		/// compress is a string rather than an int or bool, and any text is stored unchanged.
		/// </summary>
		public string compress
		{
			get { return this._compress; }
			set { this._compress = value; }
		}
	}
}
