#pragma warning disable 1591

namespace Nokia.MPlatform.MTranscodeServer
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// A plain class (no COM here): a queue of transcode jobs run one at a time on a worker
    /// thread by the transcoding stand-in (Nokia.MPlatform.TranscodeEngine). Each job reports
    /// Started, Progress and Completed (or Aborted/Error) events in the transcode namespace.
    /// </summary>
    [GuidAttribute("28B01A0B-A3C3-4FAE-A58E-30FCEFC9104C")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfacesAttribute("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0" +
        ", Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class MTranscodeServiceClass : IMTranscodeService, MTranscodeService, IMEventListener_Event, IMTranscodeServiceAdmin, IMTranscodeServiceCtrl, IMTranscodeInfo {

        private const string NS = Nokia.MPlatform.MTranscoder.MTranscodeConstants.TRANSCODE_NS;
        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob>> _queue = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob>>();
        private int _nextId = 1;
        private int _current = -1;
        private bool _abortCurrent;
        private bool _paused;
        private System.Threading.Thread _worker;

        public event IMEventListener_OnEventEventHandler OnEvent;

        /// <summary>
        /// Dispatch IDs must match the interface the COM object exposes. Id 9 is not used, so later
        /// members keep their numbers as written.
        /// </summary>
        public virtual int Add(Nokia.MPlatform.MTranscoder.MTranscodeItem piTCItem, int nPriority)
        {
            return Enqueue(Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(((Nokia.MPlatform.MTranscoder.IMTranscodeItemInt)piTCItem).SaveXML()));
        }

        /// <summary>
        /// Marked Optional, varMCProductCode can be left out, and the interop layer then passes a
        /// missing-value VARIANT. The product code is a VARIANT here, but the query methods take it
        /// as a BSTR.
        /// </summary>
        public virtual int AddFile(string strSrcURL, string strDestURL, int nPriority, uint nOutFormat, [OptionalAttribute()] object varMCProductCode)
        {
            return Enqueue(new Nokia.MPlatform.TranscodeEngine.TranscodeJob { InFile = strSrcURL, OutFile = strDestURL, Format = nOutFormat, ProductCode = varMCProductCode as string });
        }

        /// <summary>
        /// Takes the nId value that Add or AddFile returned.
        /// </summary>
        public virtual bool Remove(int nId)
        {
            lock (_queue)
                return _queue.RemoveAll(j => j.Key == nId) > 0;
        }

        public virtual int GetCount() { lock (_queue) return _queue.Count + (_current >= 0 ? 1 : 0); }

        public virtual int GetState() { return _paused ? 4 : _current >= 0 ? 3 : 2; }

        public virtual string GetContent()
        {
            lock (_queue)
                return string.Join(",", _queue.ConvertAll(j => j.Key.ToString()).ToArray());
        }

        public virtual int GetCurrent() { return _current; }

        /// <summary>
        /// Returns a VARIANT whose runtime type depends on the service. The out flag is set
        /// alongside it, so read it only after the call returns.
        /// </summary>
        public virtual object GetOutputFormatsForFile(string strMCProductCode, string strFilePath, out bool pbMustBeTranscoded)
        {
            pbMustBeTranscoded = false;
            return new int[0];
        }

        /// <summary>
        /// The eOutputFormat and eFormatInfo values are enum codes defined by the service and
        /// passed as plain ints. The boxed result's type depends on which info is asked for.
        /// </summary>
        public virtual object GetOutputFormatInfo(string strMCProductCode, int eOutputFormat, int eFormatInfo)
        {
            uint type = new Nokia.MPlatform.TranscodeEngine.TranscodeJob { Format = (uint)eOutputFormat }.OutType;
            if (eFormatInfo == 1)
                return type == 1 ? "video/mp4" : type == 2 ? "audio/mp4" : type == 3 ? "image/jpeg" : null;
            return type == 1 ? ".mp4" : type == 2 ? ".m4a" : type == 3 ? ".jpg" : null;
        }

        public virtual int GetNext() { lock (_queue) return _queue.Count > 0 ? _queue[0].Key : -1; }

        /// <summary>
        /// Not given a DispId, so this member binds through its interface's vtable slot rather than
        /// by dispatch ID. The same holds for every member below. nFlags is Optional and a VARIANT,
        /// so it may be left out.
        /// </summary>
        public virtual void Init(string strProfileConfigFilename, string strQueueSaveFilename, [OptionalAttribute()] object nFlags) { }

        public virtual void Close(bool bSave) { Abort(); lock (_queue) _queue.Clear(); }

        public virtual bool SaveQueue(string strFilename)
        {
            lock (_queue)
                System.IO.File.WriteAllLines(strFilename, _queue.ConvertAll(j => j.Value.SaveXML()).ToArray());
            return true;
        }

        /// <summary>
        /// With bAppend set to false, the loaded jobs are presumably meant to take the place of the
        /// current queue rather than join it.
        /// </summary>
        public virtual bool LoadQueue(string strFilename, bool bAppend)
        {
            if (!bAppend)
                lock (_queue) _queue.Clear();
            foreach (string line in System.IO.File.ReadAllLines(strFilename))
                Enqueue(Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(line));
            return true;
        }

        public virtual bool Pause() { _paused = true; return true; }

        public virtual bool Continue() { _paused = false; StartWorker(); return true; }

        public virtual bool Abort() { _abortCurrent = _current >= 0; return _abortCurrent; }

        /// <summary>
        /// Explicit implementation for the IMTranscodeInfo interface. It uses the same signature as
        /// the public GetOutputFormatsForFile, but it binds to its own interface slot.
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
            info.Properties["Size", "http://sw.nokia.com/MdE"] = (int)new System.IO.FileInfo(strFilePath).Length;
            info.Properties["ItemType", "http://sw.nokia.com/MdE"] = GetMIME(strFilePath);
            return info;
        }

        public virtual bool IsDRM(string strFilePath) { return false; }

        public virtual string GetMIME(string strFilePath)
        {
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

        /// <summary>
        /// Works like GetOutputFormatsForFile, but takes an MItem interface pointer instead of a
        /// file path.
        /// </summary>
        public virtual object GetOutputFormatsForItem(string strMCProductCode, Nokia.MPlatform.MItems.MItem piItem, out bool pbMustBeTranscoded)
        {
            return GetOutputFormatsForFile(strMCProductCode, piItem.Properties["URI", "http://sw.nokia.com/MdE"] as string, out pbMustBeTranscoded);
        }

        private int Enqueue(Nokia.MPlatform.TranscodeEngine.TranscodeJob job)
        {
            int id;
            lock (_queue)
            {
                id = _nextId++;
                _queue.Add(new System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob>(id, job));
            }
            StartWorker();
            return id;
        }

        private void StartWorker()
        {
            lock (_queue)
            {
                if (_paused || (_worker != null && _worker.IsAlive))
                    return;
                _worker = new System.Threading.Thread(Work) { IsBackground = true };
                _worker.Start();
            }
        }

        private void Work()
        {
            while (!_paused)
            {
                System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob> job;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        break;
                    job = _queue[0];
                    _queue.RemoveAt(0);
                    _current = job.Key;
                    _abortCurrent = false;
                }
                Raise(EMTranscodeServiceEvent.EMTranscodeServiceStarted, job, 0, 0, null);
                try
                {
                    bool done = job.Value.Run(() => _abortCurrent, (d, t) => Raise(EMTranscodeServiceEvent.EMTranscodeServiceProgress, job, d, t, null));
                    Raise(done ? EMTranscodeServiceEvent.EMTranscodeServiceCompleted : EMTranscodeServiceEvent.EMTranscodeServiceAborted, job, 0, 0, null);
                }
                catch (System.Exception e)
                {
                    Raise(EMTranscodeServiceEvent.EMTranscodeServiceError, job, 0, 0, e.Message);
                }
                _current = -1;
            }
            Raise(EMTranscodeServiceEvent.NPTranscodeProcessCompleted, new System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob>(-1, null), 0, 0, null);
        }

        private void Raise(EMTranscodeServiceEvent type, System.Collections.Generic.KeyValuePair<int, Nokia.MPlatform.TranscodeEngine.TranscodeJob> job, long done, long total, string error)
        {
            IMEventListener_OnEventEventHandler handler = OnEvent;
            if (handler == null)
                return;
            Nokia.MPlatform.MItems.MItem e = new Nokia.MPlatform.MItems.MItemClass();
            e.Properties["Type", NS] = (int)type;
            e.Properties["ItemID", NS] = job.Key;
            e.Properties["TimeStamp", NS] = System.Environment.TickCount;
            if (job.Value != null)
            {
                e.Properties["InFile", NS] = job.Value.InFile;
                e.Properties["OutFile", NS] = job.Value.OutFile;
                e.Properties["OutFormat", NS] = (int)job.Value.Format;
            }
            if (total > 0)
            {
                e.Properties["Done", NS] = (int)done;
                e.Properties["Total", NS] = (int)total;
            }
            if (error != null)
                e.Properties["ErrorDescription", NS] = error;
            handler(e);
        }
    }
}
#pragma warning restore 1591
