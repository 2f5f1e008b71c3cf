/*
 * Event sink for _IMVPluginCompCtrlEvents that holds only a connection cookie, which starts at 0.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.TypeLibType(
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _IMVPluginCompCtrlEvents_SinkHelper :
        global::VeltaDex._IMVPluginCompCtrlEvents
    {
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly can create a sink.
        /// </summary>
        internal _IMVPluginCompCtrlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }
}
