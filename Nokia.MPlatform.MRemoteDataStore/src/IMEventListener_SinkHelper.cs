using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MRemoteDataStore
{
	/// <summary>
	/// Helper class to implement comevent sink.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
	{
		/// <summary>
		/// Stays null until a handler is attached; while it is null, OnEvent drops incoming events
		/// without raising anything.
		/// </summary>
		public IMEventListener_OnEventEventHandler m_OnEventDelegate = null;

		// Cookie for this connection point.
		public int m_dwCookie = 0;

		/// <summary>
		/// A call with no handler attached is ignored, so events raised before a handler is set are
		/// lost rather than queued.
		/// </summary>
		public void OnEvent(object a)
		{
			// If there is a event handler, call it.
			if (m_OnEventDelegate != null)
			{
				m_OnEventDelegate(a);
				return;
			}

		}

		internal IMEventListener_SinkHelper()
		{
		}
	}
}
