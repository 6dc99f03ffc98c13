/*
 * Ties a RequestB, an AudioB and an AppB together with two scalar settings. Each nested object is
 * held by reference and starts as null, so a caller must create and assign all three before
 * reading their members.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class ParamsB
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _coreProvideType;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _soundIntensityEnable;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RequestB _request;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AudioB _audio;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AppB _app;

		public string coreProvideType
		{
			get { return this._coreProvideType; }
			set { this._coreProvideType = value; }
		}

		/// <summary>
		/// soundIntensityEnable is an int rather than a bool, so any value can be stored and
		/// nothing here interprets it.
		/// </summary>
		public int soundIntensityEnable
		{
			get { return this._soundIntensityEnable; }
			set { this._soundIntensityEnable = value; }
		}

		public RequestB request
		{
			get { return this._request; }
			set { this._request = value; }
		}

		public AudioB audio
		{
			get { return this._audio; }
			set { this._audio = value; }
		}

		public AppB app
		{
			get { return this._app; }
			set { this._app = value; }
		}
	}
}
