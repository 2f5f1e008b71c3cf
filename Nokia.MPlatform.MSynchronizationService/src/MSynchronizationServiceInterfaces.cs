using System.Runtime.InteropServices;

// The pieces of the MSynchronizationService type library that the interop lacks: the
// event interface, the coclass and proxy interfaces and the log status enum.
namespace Nokia.MPlatform.MSynchronizationService
{
	[ComVisible(false)]
	public interface IMEventListener_Event
	{
		event IMEventListener_OnEventEventHandler OnEvent;
	}

	public interface MSynchronizationService : IMSynchronization, IMEventListener_Event
	{
	}

	public interface M2XService : IMSynchronization, IMEventListener_Event
	{
	}

	public interface IMClientSyncProxy
	{
	}

	public interface MClientSyncProxy : IMClientSync, IMEventListener_Event
	{
	}

	public interface MSingleClickSync : IMSingleClickSync, IMEventListener_Event
	{
	}

	/// <summary>
	/// Status of one entry in a client sync log event.
	/// </summary>
	public enum EMClientSyncLogStatus
	{
		EMClientSyncSyncLogStatus_Success = 1,
		EMClientSyncSyncLogStatus_SkippedUpdate = 2,
		EMClientSyncSyncLogStatus_Skipped = 3,
		EMClientSyncSyncLogStatus_SkippedDelete = 4,
		EMClientSyncSyncLogStatus_Error = 5
	}
}
