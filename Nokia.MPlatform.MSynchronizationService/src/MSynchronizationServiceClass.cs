/*
 * Implements the synchronization service interfaces in managed code by forwarding every member to
 * one SyncEngine created in the constructor. The engine gets a callback that raises this class's
 * OnEvent, so events from the engine reach subscribers here. Optional flag and mode arguments
 * arrive as object and are narrowed to int before they are passed on.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MEvent;
namespace Nokia.MPlatform.MSynchronizationService
{
	/// <summary>
	/// Sync engine over a data store: a plain class (no COM here) over the sync stand-in
	/// (Nokia.MPlatform.SyncEngine).
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\x0\x0")]
	[Guid("1916FD5E-BE5A-4698-A99A-A77ADA18B491")]
	[ClassInterface(ClassInterfaceType.None)]
	public class MSynchronizationServiceClass : IMSynchronization, MSynchronizationService, IMEventListener_Event
	{
		/// <summary>
		/// The same engine instance backs every member. Because the field is readonly, the engine
		/// cannot be replaced after construction.
		/// </summary>
		private readonly Nokia.MPlatform.SyncEngine.SyncEngine _engine;

		public MSynchronizationServiceClass()
		{
		    // Copying OnEvent into h before the null check means that a handler removed on another
		    // thread between the check and the call cannot cause a NullReferenceException. When
		    // there are no subscribers, the engine's event is simply dropped.
		    _engine = new Nokia.MPlatform.SyncEngine.SyncEngine(e => { IMEventListener_OnEventEventHandler h = OnEvent; if (h != null) h(e); });
		}

		public virtual event IMEventListener_OnEventEventHandler OnEvent;
		/// <summary>
		/// This property is write-only: the value is stored on the engine, and there is no getter
		/// to read it back.
		/// </summary>
		public virtual bool AllowReceive { set { _engine.AllowReceive = value; } }
		public virtual void Init(Nokia.MPlatform.MDataStore.MDataStore piDS, [Optional] object nFlags) { _engine.Init(piDS); }
		public virtual Nokia.MPlatform.MItems.MEnum PrepareForSynchronize(IMTransfer piTransfer, Nokia.MPlatform.MItems.MEnum piEnum, [Optional] object nFlags) { return _engine.PrepareForSynchronize(piTransfer, piEnum); }
		/// <summary>
		/// nFlags reaches the engine only when it is a boxed int or an enum value, and any other
		/// type becomes 0. For example, a boxed 3 passes 3, but the string "3" passes 0.
		/// </summary>
		public virtual void Synchronize(IMTransfer piTransfer, Nokia.MPlatform.MItems.MEnum piEnum, [Optional] object nFlags) { _engine.Synchronize(piTransfer, piEnum, nFlags is int || nFlags is Enum ? System.Convert.ToInt32(nFlags) : 0); }
		public virtual void Abort() { _engine.Abort(); }
		public virtual Nokia.MPlatform.MItems.MItem GetTransferItem(IMTransfer piTransfer) { return _engine.GetTransferItem(piTransfer); }
		/// <summary>
		/// nMode follows the same rule as the flags in Synchronize: an int or enum value is
		/// converted, and anything else sends 0.
		/// </summary>
		public virtual void SetRemoteItemDelete(Nokia.MPlatform.MItems.MItem piItem, [Optional] object nMode) { _engine.SetRemoteItemDelete(piItem, nMode is int || nMode is Enum ? System.Convert.ToInt32(nMode) : 0); }
		/// <summary>
		/// piTransferItem is cast to IMItem before the engine is called. A null passes through as
		/// null, but an object that does not implement IMItem throws InvalidCastException.
		/// </summary>
		public virtual int Add(Nokia.MPlatform.MItems.MItem piItem, [Optional] object piTransferItem, [Optional] object nFlags) { return _engine.Add(piItem, (Nokia.MPlatform.MItems.IMItem)piTransferItem); }
		public virtual Nokia.MPlatform.MItems.MItem MergeItems(Nokia.MPlatform.MItems.MItem piLeftItem, Nokia.MPlatform.MItems.MItem piRightItem, int nFlags) { return _engine.MergeItems(piLeftItem, piRightItem); }
		public virtual Nokia.MPlatform.MItems.MEnum CreateSyncSubset(Nokia.MPlatform.MItems.MItem piTransferItem, Nokia.MPlatform.MItems.MEnum piEnum, [Optional] object nFlags) { return _engine.CreateSyncSubset(piTransferItem, piEnum); }
		public virtual void SetItemSyncState(Nokia.MPlatform.MItems.MItem piTransferItem, Nokia.MPlatform.MItems.MItem piItem, DateTime dtSync, [Optional] object bDelete) { _engine.SetItemSyncState(piTransferItem, piItem, dtSync); }
		public virtual Nokia.MPlatform.MItems.MItem GetTransferItemFromUID(string strTransferUID) { return _engine.GetTransferItemFromUID(strTransferUID); }
	}
}
