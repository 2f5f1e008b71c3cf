/*
 * Declares ConnAPI.dll entry points that convert a file on the phone file system and list the file
 * types it can convert. Each takes a file system handle, passes strings as UTF-16 and returns a
 * uint status.
 */
using System;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
    internal abstract class CONAFileConversion
	{
        #region -------------  Functions exported from ConnAPI.DLL  ------------

        // ---------------  File conversion methods (Phone file system) -----------

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAConvertFile(IntPtr hFSHandle,
            string pstrFileName,
            out string ppstrNewFileName,
            string pstrTargetPath);


        /// <summary>
        /// Returns the type structures as an unmanaged pointer plus a count; pass both to
        /// CONAFreeConvertFileTypes after reading.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetConvertFileTypes(IntPtr hFSHandle,
            out uint pdwNumberOfStructures,
            out IntPtr ppFileTypeStructures);


        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAFreeConvertFileTypes(int dwNumberOfStructures,
            IntPtr ppFileTypeStructures);

        #endregion
	}
}
