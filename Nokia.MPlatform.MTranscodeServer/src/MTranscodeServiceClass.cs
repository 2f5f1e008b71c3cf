/*
 * Exposes a transcode queue through several service interfaces by passing every call to one shared
 * TranscodeServer instance and relaying that server's events to the OnEvent listeners of each
 * object. Jobs enter the queue either as transcode items, which are converted through their XML
 * form, or as plain source and destination paths. Queue state is reported as numeric codes, as job
 * ids or as a comma-joined id list. Queues can be written to a text file and read back with one
 * serialized job per line. File MIME types and output format details are worked out from file
 * extensions and job format types.
 */
#pragma warning disable 1591

namespace Nokia.MPlatform.MTranscodeServer
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// A plain class (no COM here): a client of the transcode server stand-in
    /// (Nokia.MPlatform.TranscodeEngine.TranscodeServer), whose job events it raises.
    /// </summary>
    [GuidAttribute("28B01A0B-A3C3-4FAE-A58E-30FCEFC9104C")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfacesAttribute("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0" +
        ", Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class MTranscodeServiceClass : IMTranscodeService, MTranscodeService, IMEventListener_Event, IMTranscodeServiceAdmin, IMTranscodeServiceCtrl, IMTranscodeInfo {

        /// <summary>
        /// Every member reads this singleton, so all instances of this class share one queue, one
        /// current job and one pause state.
        /// </summary>
        private static Nokia.MPlatform.TranscodeEngine.TranscodeServer Server { get { return Nokia.MPlatform.TranscodeEngine.TranscodeServer.Instance; } }

        public MTranscodeServiceClass()
        {
            // The delegate is copied into a local before the null check, so a listener removed
            // between the check and the call cannot cause a null invocation.
            Server.Event += e => { IMEventListener_OnEventEventHandler handler = OnEvent; if (handler != null) handler(e); };
        }

        public event IMEventListener_OnEventEventHandler OnEvent;

        public virtual int Add(Nokia.MPlatform.MTranscoder.MTranscodeItem piTCItem, int nPriority)
        {
            // The item becomes a job by serializing it to XML and parsing that back. The cast
            // throws if piTCItem does not implement IMTranscodeItemInt.
            return Server.Add(Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(((Nokia.MPlatform.MTranscoder.IMTranscodeItemInt)piTCItem).SaveXML()), null);
        }

        public virtual int AddFile(string strSrcURL, string strDestURL, int nPriority, uint nOutFormat, [OptionalAttribute()] object varMCProductCode)
        {
            // When varMCProductCode is omitted or is not a string, the as cast leaves ProductCode
            // null.
            return Server.Add(new Nokia.MPlatform.TranscodeEngine.TranscodeJob { InFile = strSrcURL, OutFile = strDestURL, Format = nOutFormat, ProductCode = varMCProductCode as string }, null);
        }

        public virtual bool Remove(int nId)
        {
            return Server.Remove(nId);
        }

        public virtual int GetCount() { return Server.Count; }

        /// <summary>
        /// Pause wins over a running job. For example, not paused with Current 5 gives 3, and not
        /// paused with Current -1 gives 2.
        /// </summary>
        public virtual int GetState() { return Server.Paused ? 4 : Server.Current >= 0 ? 3 : 2; }

        public virtual string GetContent()
        {
            // Queued job ids are joined in queue order, so ids 3 and 7 give "3,7", and an empty
            // queue gives "".
            return string.Join(",", Server.Queued.ConvertAll(j => j.Key.ToString()).ToArray());
        }

        public virtual int GetCurrent() { return Server.Current; }

        public virtual object GetOutputFormatsForFile(string strMCProductCode, string strFilePath, out bool pbMustBeTranscoded)
        {
            pbMustBeTranscoded = false;
            return new int[0];
        }

        public virtual object GetOutputFormatInfo(string strMCProductCode, int eOutputFormat, int eFormatInfo)
        {
            // A temporary job is built only to read the OutType that follows from its Format. If
            // eFormatInfo is 1 the result is a MIME type, and any other value gives a file
            // extension. An OutType of 2 yields "audio/mp4" or ".m4a", and an OutType outside 1 to
            // 3 yields null.
            uint type = new Nokia.MPlatform.TranscodeEngine.TranscodeJob { Format = (uint)eOutputFormat }.OutType;
            if (eFormatInfo == 1)
                return type == 1 ? "video/mp4" : type == 2 ? "audio/mp4" : type == 3 ? "image/jpeg" : null;
            return type == 1 ? ".mp4" : type == 2 ? ".m4a" : type == 3 ? ".jpg" : null;
        }

        /// <summary>
        /// Returns the id at the head of the queue, or -1 when the queue is empty.
        /// </summary>
        public virtual int GetNext() { var queued = Server.Queued; return queued.Count > 0 ? queued[0].Key : -1; }

        public virtual void Init(string strProfileConfigFilename, string strQueueSaveFilename, [OptionalAttribute()] object nFlags) { }

        /// <summary>
        /// The running job is aborted before the queue is cleared, which leaves nothing current or
        /// waiting.
        /// </summary>
        public virtual void Close(bool bSave) { Abort(); Server.Clear(); }

        public virtual bool SaveQueue(string strFilename)
        {
            // The file is overwritten with one line per queued job. LoadQueue parses each line as
            // a whole job, so the round trip depends on each SaveXML result containing no line
            // break.
            System.IO.File.WriteAllLines(strFilename, Server.Queued.ConvertAll(j => j.Value.SaveXML()).ToArray());
            return true;
        }

        public virtual bool LoadQueue(string strFilename, bool bAppend)
        {
            // Without bAppend the existing queue is discarded first, so the file contents replace
            // it.
            if (!bAppend)
                Server.Clear();
            foreach (string line in System.IO.File.ReadAllLines(strFilename))
                Server.Add(Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(line), null);
            return true;
        }

        public virtual bool Pause() { Server.Pause(); return true; }

        public virtual bool Continue() { Server.Continue(); return true; }

        public virtual bool Abort() { return Server.Abort(); }

        /// <summary>
        /// Both explicit interface members forward to the virtual public methods, so an override
        /// also applies to calls made through IMTranscodeInfo.
        /// </summary>
        object IMTranscodeInfo.GetOutputFormatsForFile(string strMCProductCode, string strFilePath, out bool pbMustBeTranscoded)
        {
            return GetOutputFormatsForFile(strMCProductCode, strFilePath, out pbMustBeTranscoded);
        }

        object IMTranscodeInfo.GetOutputFormatInfo(string strMCProductCode, int eOutputFormat, int eFormatInfo)
        {
            return GetOutputFormatInfo(strMCProductCode, eOutputFormat, eFormatInfo);
        }

        public virtual Nokia.MPlatform.MItems.MItem GetFileInfo(string strFilePath)
        {
            Nokia.MPlatform.MItems.MItem info = new Nokia.MPlatform.MItems.MItemClass();
            info.Properties["URI", "http://sw.nokia.com/MdE"] = strFilePath;
            // FileInfo.Length throws if the file does not exist, and its long value is cast to
            // int.
            info.Properties["Size", "http://sw.nokia.com/MdE"] = (int)new System.IO.FileInfo(strFilePath).Length;
            info.Properties["ItemType", "http://sw.nokia.com/MdE"] = GetMIME(strFilePath);
            return info;
        }

        public virtual bool IsDRM(string strFilePath) { return false; }

        public virtual string GetMIME(string strFilePath)
        {
            // The extension is lowercased first, so ".JPG" matches too. A path with no extension
            // gives an empty string and falls to the default.
            switch (System.IO.Path.GetExtension(strFilePath).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".mp4": return "video/mp4";
                case ".3gp": return "video/3gpp";
                case ".avi": return "video/avi";
                case ".wmv": return "video/x-ms-wmv";
                case ".mp3": return "audio/mpeg";
                default: return "application/octet-stream";
            }
        }

        public virtual object GetOutputFormatsForItem(string strMCProductCode, Nokia.MPlatform.MItems.MItem piItem, out bool pbMustBeTranscoded)
        {
            // If the item's URI property is not a string, null is passed on as the path.
            return GetOutputFormatsForFile(strMCProductCode, piItem.Properties["URI", "http://sw.nokia.com/MdE"] as string, out pbMustBeTranscoded);
        }
    }
}
#pragma warning restore 1591
