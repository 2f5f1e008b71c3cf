/*
 * Hosts a COM ActiveX control inside Windows Forms through AxHost, which calls AttachInterfaces to
 * obtain the control's interface and calls CreateSink and DetachSink to connect and release its
 * event sink. Each public method forwards its call to the shared ocx field and first throws
 * InvalidActiveXStateException if that field is still null. The event multicaster receives
 * connection-point callbacks and keeps a reference to its host control.
 */
namespace AxVeltaDex
{
    [System.Windows.Forms.AxHost.ClsidAttribute("{34f35869-6a41-4723-820a-56837e0ab0b8}")]
    [System.ComponentModel.DesignTimeVisible(true)]
    public class AxMVPluginCompCtrl : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Assigned only in AttachInterfaces; it stays null before the control exists or if the
        /// cast fails, so every wrapper method checks it.
        /// </summary>
        private VeltaDex.IMVPluginCompCtrl ocx;
        private AxMVPluginCompCtrlEventMulticaster eventMulticaster;
        /// <summary>
        /// Created in CreateSink and released in DetachSink; it stays null if the connection
        /// attempt throws.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        public virtual void Open(uint hWndParent)
        {
            // The object cast makes this a plain reference check on the COM interface.
            if ((object)ocx == null)
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Open", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.Open(hWndParent);
        }
        public virtual void Close()
        {
            if ((object)ocx == null)
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Close", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.Close();
        }
        public virtual void AddVisualSource(string bstrFileName, int lFileType)
        {
            if ((object)ocx == null)
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AddVisualSource", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            ocx.AddVisualSource(bstrFileName, lFileType);
        }
        public virtual int GetCountOutputFile()
        {
            if ((object)ocx == null)
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCountOutputFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int lNumberOfFiles = ocx.GetCountOutputFile();
            return lNumberOfFiles;
        }
        public virtual string GetOutputFile(int lIndex)
        {
            if ((object)ocx == null)
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetOutputFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string File = ocx.GetOutputFile(lIndex);
            return File;
        }
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxMVPluginCompCtrlEventMulticaster(this);
                // Registers eventMulticaster on ocx as the sink for the control's event interface;
                // any failure is swallowed, so the control still works without events.
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(VeltaDex._IMVPluginCompCtrlEvents));
            }
            catch (System.Exception) { }
        }
        protected override void DetachSink()
        {
            // Also swallows the null reference raised when CreateSink never set cookie.
            try { cookie.Disconnect(); }
            catch (System.Exception) { }
        }
        protected override void AttachInterfaces()
        {
            try { ocx = (VeltaDex.IMVPluginCompCtrl)GetOcx(); }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Passes the same CLSID as the class attribute, so AxHost creates that COM class.
        /// </summary>
        public AxMVPluginCompCtrl() : base("34f35869-6a41-4723-820a-56837e0ab0b8")
        { }
    }
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxMVPluginCompCtrlEventMulticaster : VeltaDex._IMVPluginCompCtrlEvents
    {
        private AxMVPluginCompCtrl parent;
        public AxMVPluginCompCtrlEventMulticaster(AxMVPluginCompCtrl parent)
        {
            this.parent = parent;
        }
    }
}
