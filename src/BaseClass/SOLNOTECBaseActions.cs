using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// The callbacks a device client reports through: console and error text, the start and end
	/// of a load, each device found (onAdd) or changed (onUpdate), and a bad address or login.
	/// </summary>
	public class SOLNOTECBaseActions : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action<string> onError;
		public Action onBegin;
		public Action onEnd;
		public Action<SOLNOTECBaseDevice> onAdd;
		public Action<SOLNOTECBaseDevice> onUpdate;
		public Action onInvalidIP;
		public Action onInvalidLogin;

		/// <summary>
		/// Drops every callback, so nothing reaches the owner after it is disposed.
		/// </summary>
		public virtual void Dispose()
		{
			onBegin = null;
			onEnd = null;
			onAdd = null;
			onUpdate = null;
			onInvalidIP = null;
			onInvalidLogin = null;
			onError = null;
			onException = null;
			onConsole = null;
		}
	}
}
