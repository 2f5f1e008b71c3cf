/*
 * Wraps one file entry read from the device's file system: Create copies the native
 * CONAPI_FILE_INFO into a new instance, and the properties afterwards only read those copied
 * values.
 */
using System;
using static Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI.FSAPIDefinitions;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Immutable file info, built only from native file data by Create.
    /// </summary>
    public class CONAFile
    {
        string _name;
        string _mimeType;
        Int32 _attributes;
        Int32 _size;
        DateTime _dateTime;

        protected CONAFile()
        {
        }

        public String Name
        {
            get { return _name; }
        }

        public String MIMEType
        {
            get { return _mimeType; }
        }

        public Int32 Attributes
        {
            get { return _attributes; }
        }

        public Int32 FileSize
        {
            get { return _size; }
        }

        public DateTime FileTime
        {
            get { return _dateTime; }
        }

        internal static unsafe CONAFile Create(CONAPI_FILE_INFO fileInfo)
        {
            var file = new CONAFile();
            file._name = new string(fileInfo.pstrName);
            file._mimeType = new string(fileInfo.pstrMIMEType);
            file._attributes = fileInfo.dwAttributes;
            file._size = fileInfo.dwFileSize;
            // Each half goes through uint so a low half with its top bit set is not sign-extended
            // into the high half; for example high 1 and low 0 give 4294967296 ticks of 100 ns.
            long temp = ((long)(uint)fileInfo.tFileTime.dwHighDateTime << 32) + (long)(uint)fileInfo.tFileTime.dwLowDateTime;
            file._dateTime = DateTime.FromFileTime(temp);
            return file;
        }
    }
}
