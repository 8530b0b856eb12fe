// Stand-in for the Extensibility interop assembly: the interface by which Excel loads a COM add-in.
using System;

namespace Extensibility
{
	/// <summary>
	/// Lacks modes that Extensibility has, such as ext_cm_External.
	/// </summary>
	public enum ext_ConnectMode { ext_cm_AfterStartup, ext_cm_Startup }
	public enum ext_DisconnectMode { ext_dm_HostShutdown, ext_dm_UserClosed }

	public interface IDTExtensibility2
	{
		void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}
