using System.Runtime.InteropServices;

// The pieces of the MMTPTransfer type library that the interop lacks: the event
// interface and the enumerator, callback and coclass interfaces.
namespace Nokia.MPlatform.MMTPTransfer
{
	[ComVisible(false)]
	public interface IMEventListener_Event
	{
		event IMEventListener_OnEventEventHandler OnEvent;
	}

	public interface IMMTPTransferEnum
	{
	}

	public interface MMTPTransfer : IMMTPTransfer, IMEventListener_Event
	{
	}

	public interface MMTPTransferEnum : IMMTPTransferEnum, IMEventListener_Event
	{
	}

	public interface _MInnerMTPCallback : _IMInnerMTPCallback
	{
	}
}
