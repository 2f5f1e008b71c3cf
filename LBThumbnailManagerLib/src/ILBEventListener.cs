/*
 * COM event plumbing for ILBEventListener. The sink helper implements the callback interface and
 * forwards each OnEvent call to its delegate field, keeping the cookie from its connection. The
 * event provider maps the managed OnEvent event onto add_OnEvent and remove_OnEvent. Its Finalize
 * method, under a lock on the provider, unadvises each stored sink by cookie, releases the
 * connection point and drops the sink list.
 */
namespace LBThumbnailManagerLib
{
	/// <summary>
	/// The GUID and IUnknown layout tie this interface to the COM callback interface. Calls go
	/// through the vtable, not IDispatch.
	/// </summary>
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.Guid("BC942E80-9EA2-4556-BDAE-0EE286BC04BD")]
	[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
	public interface ILBEventListener
	{
		/// <summary>
		/// The event object arrives as an IDispatch pointer, seen here as a plain object.
		/// </summary>
		void OnEvent([System.Runtime.InteropServices.In][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object piEvent);
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate void ILBEventListener_OnEventEventHandler([System.Runtime.InteropServices.In][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object piEvent);

	/// <summary>
	/// Tells the runtime which source interface and provider class implement this managed event
	/// interface on the COM object.
	/// </summary>
	[System.Runtime.InteropServices.ComEventInterface(typeof(ILBEventListener), typeof(ILBEventListener_EventProvider))]
	[System.Runtime.InteropServices.ComVisible(false)]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public interface ILBEventListener_Event
	{
		event ILBEventListener_OnEventEventHandler OnEvent;
	}

	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class ILBEventListener_SinkHelper : ILBEventListener
	{
		/// <summary>
		/// Called by OnEvent. Null makes the callback do nothing.
		/// </summary>
		public ILBEventListener_OnEventEventHandler m_OnEventDelegate;

		/// <summary>
		/// Connection cookie, 0 until set. Finalize passes it to Unadvise.
		/// </summary>
		public int m_dwCookie;

		internal ILBEventListener_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnEventDelegate = null;
		}

		public void OnEvent(object piEvent)
		{
			if (this.m_OnEventDelegate != null)
			{
				this.m_OnEventDelegate(piEvent);
			}
		}
	}

	internal sealed partial class ILBEventListener_EventProvider
	{
		event ILBEventListener_OnEventEventHandler ILBEventListener_Event.OnEvent
		{
			add { this.add_OnEvent(value); }
			remove { this.remove_OnEvent(value); }
		}

		// Unadvises every sink still connected and releases the connection point (Dispose calls it).
		private void Finalize()
		{
			// The provider's monitor is held across the loop and the release, so both run as one
			// step with respect to other code locking the provider.
			System.Threading.Monitor.Enter(this);
			try
			{
				// Null after a previous run, which makes a second call do nothing.
				if (this.m_ConnectionPoint != null)
				{
					foreach (ILBEventListener_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
					{
						this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
					this.m_ConnectionPoint = null;
					// Nulling both fields marks the provider as torn down.
					this.m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}
	}
}
