/*
 * Carries the request settings that ParamsB exposes as request: three strings, including refText,
 * and five int settings. Each property is a direct get/set over a hidden private field with no
 * validation, so the ints read 0 and the strings read null until assigned.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class RequestB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _coreType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _tokenId;
		/// <summary>
		/// attachAudioUrl and getParam are ints, not bools, and any value is stored unchanged.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _attachAudioUrl;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _getParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _precision;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _refText;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _phonemeDiagnosis;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _scale;

		public string coreType
		{
			get { return this._coreType; }
			set { this._coreType = value; }
		}

		public string tokenId
		{
			get { return this._tokenId; }
			set { this._tokenId = value; }
		}

		public int attachAudioUrl
		{
			get { return this._attachAudioUrl; }
			set { this._attachAudioUrl = value; }
		}

		public int getParam
		{
			get { return this._getParam; }
			set { this._getParam = value; }
		}

		public int precision
		{
			get { return this._precision; }
			set { this._precision = value; }
		}

		public string refText
		{
			get { return this._refText; }
			set { this._refText = value; }
		}

		/// <summary>
		/// The public name phoneme_diagnosis differs from its backing field _phonemeDiagnosis.
		/// Renaming the property changes the name callers see, while the field name stays private.
		/// </summary>
		public int phoneme_diagnosis
		{
			get { return this._phonemeDiagnosis; }
			set { this._phonemeDiagnosis = value; }
		}

		public int scale
		{
			get { return this._scale; }
			set { this._scale = value; }
		}
	}
}
