using System.Runtime.InteropServices;

// The pieces of the MFileSystemTransfer type library that the interop lacks: the
// event interface and the enumerator and coclass interfaces.
namespace Nokia.MPlatform.MFileSystemTransfer
{
	[ComVisible(false)]
	public interface IMEventListener_Event
	{
		event IMEventListener_OnEventEventHandler OnEvent;
	}

	public interface IMFileSystemTransferEnum
	{
	}

	[Guid("A60A0BB0-473E-403C-98F6-72F51047797E")]
	public interface MFileSystemTransfer : IMFileSystemTransferInit, IMEventListener_Event
	{
	}

	public interface MFileSystemTransferEnum : IMFileSystemTransferEnum, IMEventListener_Event
	{
	}
}
