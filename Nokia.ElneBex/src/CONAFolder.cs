/*
 * Wraps one native folder record as a read-only managed object. Create copies the name, label and
 * memory-type strings, the attribute word and the folder time out of a CONAPI_FOLDER_INFO. The
 * constructor is protected and sets nothing, so outside code only gets populated instances through
 * Create or a subclass.
 */
using System;
using Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI;
using static Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI.FSAPIDefinitions;
using System.Security.Permissions;


namespace Nokia.ElneBex
{
    public class CONAFolder
    {
        string _name;
        string _label;
        string _memoryType;
        Int32 _attributes;
        DateTime _dateTime;

        protected CONAFolder()
        { 
        } 
                
        public String Name
        {
            get { return _name; }
        }
        
        public String Label
        {
            get { return _label; }
        }
        
        public String MemoryType
        {
            get { return _memoryType; }
        }
        
        public Int32 Attributes
        {
            get { return _attributes; }
        }
        
        public DateTime FolderTime
        {
            get { return _dateTime; }
        }

        internal static unsafe CONAFolder Create(CONAPI_FOLDER_INFO folderInfo)
        {
            // Each native null-terminated string is copied into a managed string, so the folder
            // keeps no pointer into the native structure.
            var name = new string(folderInfo.pstrName);
            var label = new string(folderInfo.pstrLabel);
            var type = new string(folderInfo.pstrMemoryType);
            
            // The two 32-bit halves of the file time are joined into one 64-bit count. Casting
            // each half through uint stops a half with its top bit set from being sign-extended
            // before the high half is shifted up 32 bits and added.
            long temp = ((long)(uint)folderInfo.tFolderTime.dwHighDateTime << 32) + (long)(uint)folderInfo.tFolderTime.dwLowDateTime;
            // FromFileTime converts the count to local time.
            var time = DateTime.FromFileTime(temp);

            var folder = new CONAFolder();

            folder._name = name;
            folder._label = label;
            folder._memoryType = type;
            folder._attributes = folderInfo.dwAttributes;
            folder._dateTime = time;

            return folder;
        }
    }
}
