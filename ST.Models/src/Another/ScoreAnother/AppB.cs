/*
 * Holds four string values in a plain settable object that ParamsB carries as its app member. No
 * checks run, so each property stays null until it is assigned.
 */
using System.Diagnostics;

namespace ST.Models.Another.ScoreAnother
{
	public class AppB
    {
		/// <summary>
		/// Each backing field is hidden from debugger windows, so a debugger shows each value only
		/// once, under its property.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _applicationId;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _sig;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _userId;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _timestamp;

		public string applicationId
		{
			get { return this._applicationId; }
			set { this._applicationId = value; }
		}

		public string sig
		{
			get { return this._sig; }
			set { this._sig = value; }
		}

		public string userId
		{
			get { return this._userId; }
			set { this._userId = value; }
		}

		public string timestamp
		{
			get { return this._timestamp; }
			set { this._timestamp = value; }
		}
	}
}
