/*
 * Bridges a COM object's connection-point events to .NET delegates. The constructor stores the
 * container, and the connection point is looked up lazily on the first subscription. Each added
 * delegate gets its own sink helper, advised on that point, with its cookie kept for removal.
 * Removing the last sink releases the point and clears state so a later add starts over. Add and
 * remove both lock on the instance.
 */
namespace LBThumbnailManagerLib
{
	internal sealed partial class ILBEventListener_EventProvider : ILBEventListener_Event, System.IDisposable
	{
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		private System.Collections.ArrayList m_aEventSinkHelpers;

		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint ppCP = null;
			// Interface ID of the event interface whose connection point is requested from the
			// container.
			System.Guid riid = new System.Guid(new byte[]
			{
				128,
				46,
				148,
				188,
				162,
				158,
				86,
				69,
				189,
				174,
				14,
				226,
				134,
				188,
				4,
				189
			});
			this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
			this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)ppCP;
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public void add_OnEvent(ILBEventListener_OnEventEventHandler pDelegate)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				// Null before the first subscription and again after the last one is removed, so
				// Init reruns in both cases.
				if (this.m_ConnectionPoint == null)
				{
					this.Init();
				}
				ILBEventListener_SinkHelper lBEventListener_SinkHelper = new ILBEventListener_SinkHelper();
				int pdwCookie = 0;
				// The returned cookie identifies this sink, and remove_OnEvent needs it to
				// Unadvise.
				this.m_ConnectionPoint.Advise(lBEventListener_SinkHelper, out pdwCookie);
				lBEventListener_SinkHelper.m_dwCookie = pdwCookie;
				lBEventListener_SinkHelper.m_OnEventDelegate = pDelegate;
				this.m_aEventSinkHelpers.Add(lBEventListener_SinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_OnEvent(ILBEventListener_OnEventEventHandler pDelegate)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_aEventSinkHelpers != null)
				{
					int count = this.m_aEventSinkHelpers.Count;
					int num = 0;
					while (num < count)
					{
						ILBEventListener_SinkHelper lBEventListener_SinkHelper = (ILBEventListener_SinkHelper)this.m_aEventSinkHelpers[num];
						// Only the first sink whose delegate equals the argument is removed per
						// call.
						if (lBEventListener_SinkHelper.m_OnEventDelegate != null && lBEventListener_SinkHelper.m_OnEventDelegate.Equals(pDelegate))
						{
							this.m_aEventSinkHelpers.RemoveAt(num);
							this.m_ConnectionPoint.Unadvise(lBEventListener_SinkHelper.m_dwCookie);
							// The count was read before RemoveAt, so one or fewer means the list
							// is now empty.
							if (count <= 1)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
								this.m_ConnectionPoint = null;
								this.m_aEventSinkHelpers = null;
							}
							break;
						}
						num++;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public ILBEventListener_EventProvider(object container)
		{
			this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
		}

		public void Dispose()
		{
			this.Finalize();
			// Finalization is suppressed because cleanup has already run here.
			System.GC.SuppressFinalize(this);
		}
	}
}
