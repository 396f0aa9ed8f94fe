// Stands in for Visual Studio .NET 2003's Extensibility API, which can't run here:
// only what the ABD add-in calls.
namespace Extensibility
{
	using System;

	/// <summary>How the host loads an add-in.</summary>
	public enum ext_ConnectMode
	{
		ext_cm_Startup
	}

	/// <summary>How the host unloads an add-in.</summary>
	public enum ext_DisconnectMode
	{
		ext_dm_HostShutdown,
		ext_dm_UserClosed
	}

	/// <summary>Implemented by an add-in: the host calls it as it loads and unloads the add-in.</summary>
	public interface IDTExtensibility2
	{
		void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}
