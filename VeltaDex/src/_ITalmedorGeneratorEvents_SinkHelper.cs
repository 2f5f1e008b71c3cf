/*
 * Receives _ITalmedorGeneratorEvents callbacks from the COM object and passes each one to the
 * delegate in the matching public field. It drops the call when that field is null, and
 * ShowMessageBox still answers through its out parameter. Handlers are attached by assigning these
 * fields, one delegate per event, and m_dwCookie is kept beside them as an int starting at 0.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    [global::System.Runtime.InteropServices.TypeLibType(
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _ITalmedorGeneratorEvents_SinkHelper :
        global::VeltaDex._ITalmedorGeneratorEvents
    {

        public _ITalmedorGeneratorEvents_OnProgressEventHandler m_OnProgressDelegate;

        public _ITalmedorGeneratorEvents_OnCompleteEventHandler m_OnCompleteDelegate;

        public _ITalmedorGeneratorEvents_ShowMessageBoxEventHandler m_ShowMessageBoxDelegate;

        public int m_dwCookie;

        public void OnProgress(
            int a,
            int b)
        {
            if (this.m_OnProgressDelegate != null)
            {
                // a and b pass through unchanged, and nothing here checks their range.
                this.m_OnProgressDelegate(a, b);
                return;
            }
        }

        public void OnComplete()
        {
            if (this.m_OnCompleteDelegate != null)
            {
                // Takes no arguments, so the handler learns only that the callback fired.
                this.m_OnCompleteDelegate();
                return;
            }
        }

        /// <summary>
        /// The answer is written back through c; with no handler attached, c is 0.
        /// </summary>
        public void ShowMessageBox(
            string a,
            int b,
            out int c)
        {
            if (this.m_ShowMessageBoxDelegate != null)
            {
                // An attached handler must assign c before returning.
                this.m_ShowMessageBoxDelegate(a, b, out c);
                return;
            }
            c = 0;
        }

        /// <summary>
        /// Every field starts empty: no handler is attached and the cookie is 0.
        /// </summary>
        internal _ITalmedorGeneratorEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnProgressDelegate = null;
            this.m_OnCompleteDelegate = null;
            this.m_ShowMessageBoxDelegate = null;
        }
    }
};
