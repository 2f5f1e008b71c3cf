/*
 * Implements IMEventListener by forwarding each OnEvent call to the delegate stored in a public
 * field, and keeps an int cookie next to it that starts at 0.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
    {
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;
        public int m_dwCookie;

        public void OnEvent(object a)
        {
            // With no delegate set the call does nothing, so an event that arrives before a
            // handler is assigned is dropped.
            if (this.m_OnEventDelegate != null)
            {
                this.m_OnEventDelegate(a);
            }
        }
        /// <summary>
        /// Only code in this assembly can create the helper, and it starts empty.
        /// </summary>
        internal IMEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }
    }
}
