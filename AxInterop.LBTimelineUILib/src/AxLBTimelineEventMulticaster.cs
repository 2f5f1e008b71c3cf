/*
 * Receives OnEvent callbacks through ILBEventListener and hands each one to the owning
 * AxLBTimeline, wrapped in an ILBEventListener_OnEventEvent, for RaiseOnOnEvent to raise.
 */
namespace AxLBTimelineUILib
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using LBTimelineUILib;


    [ClassInterface(ClassInterfaceType.None)]
    public class AxLBTimelineEventMulticaster : ILBEventListener
    {
        private AxLBTimeline parent;

        public AxLBTimelineEventMulticaster(AxLBTimeline parent)
        {
            this.parent = parent;
        }
        
        public virtual void OnEvent(object piEvent)
        {
            ILBEventListener_OnEventEvent e = new ILBEventListener_OnEventEvent(piEvent);
            
            // The parent is passed as the sender, so handlers see the control, not this
            // multicaster.
            parent.RaiseOnOnEvent(parent, e);
        }
    }
}
