namespace Nokia.MPlatform.MRemoteDataStore
{
	using System.Runtime.InteropServices;
	using Nokia.MPlatform.MDataStore;

	// The coclass interface and the event interface of the type library, which the
	// interop left out: callers hold the remote store through these names.

	public interface MRemoteDataStore : IMDataStore, IMRemoteDataStore, IMEventListener_Event
	{
	}

	[ComVisible(false)]
	public interface IMEventListener_Event
	{
		event IMEventListener_OnEventEventHandler OnEvent;
	}

	/// <summary>
	/// Which items CreateItemSubset picks, under the names the photo program uses; the values are
	/// those of EMCreateItemSubsetTarget.
	/// </summary>
	public enum EMRDSItemSubsetType
	{
		EREADYRECIEVEITEMS = EMCreateItemSubsetTarget.EMCreateItemSubsetTarget_Remote,
		EREADYSENDITEMS = EMCreateItemSubsetTarget.EMCreateItemSubsetTarget_Local,
	}
}
