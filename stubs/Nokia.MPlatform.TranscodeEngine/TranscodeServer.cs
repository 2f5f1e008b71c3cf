// Stand-in for the MPlatform transcode server: one queue per process (the server was a single
// out-of-process service shared by all its clients), worked off one job at a time on a worker
// thread. Every client sees the events of every job (Started, Progress, Completed, Aborted,
// Error, and ProcessCompleted when the queue runs empty) as items in the transcode namespace.
using System;
using System.Collections.Generic;
using System.Threading;
using Nokia.MPlatform.MItems;

namespace Nokia.MPlatform.TranscodeEngine
{
    public sealed class TranscodeServer
    {
        public const string Ns = "http://www.nokia.com/Me2e/ns/transcode";
        // Event types (EMTranscodeServiceEvent).
        public const int Started = 1, Completed = 2, Error = 3, Progress = 4, Aborted = 7, ProcessCompleted = 8;

        public static readonly TranscodeServer Instance = new TranscodeServer();

        private readonly List<KeyValuePair<int, TranscodeJob>> _queue = new List<KeyValuePair<int, TranscodeJob>>();
        private readonly Dictionary<int, object> _sources = new Dictionary<int, object>();
        private int _nextId = 1;
        private int _current = -1;
        private bool _abortCurrent;
        private bool _paused;
        private Thread _worker;

        /// <summary>Raised for each job event, with the event item.</summary>
        public event Action<object> Event;

        /// <summary>Queues the job; sourceItem, when given, goes with its events.</summary>
        public int Add(TranscodeJob job, object sourceItem)
        {
            int id;
            lock (_queue)
            {
                id = _nextId++;
                _queue.Add(new KeyValuePair<int, TranscodeJob>(id, job));
                if (sourceItem != null)
                    _sources[id] = sourceItem;
            }
            StartWorker();
            return id;
        }

        public bool Remove(int id)
        {
            lock (_queue)
                return _queue.RemoveAll(j => j.Key == id) > 0;
        }

        public int Count { get { lock (_queue) return _queue.Count + (_current >= 0 ? 1 : 0); } }
        public int Current { get { return _current; } }
        public bool Paused { get { return _paused; } }
        public List<KeyValuePair<int, TranscodeJob>> Queued { get { lock (_queue) return new List<KeyValuePair<int, TranscodeJob>>(_queue); } }

        public void Clear()
        {
            lock (_queue)
                _queue.Clear();
        }

        public bool Abort()
        {
            _abortCurrent = _current >= 0;
            return _abortCurrent;
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Continue()
        {
            _paused = false;
            StartWorker();
        }

        private void StartWorker()
        {
            lock (_queue)
            {
                if (_paused || (_worker != null && _worker.IsAlive))
                    return;
                _worker = new Thread(Work) { IsBackground = true };
                _worker.Start();
            }
        }

        private void Work()
        {
            while (!_paused)
            {
                KeyValuePair<int, TranscodeJob> job;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        break;
                    job = _queue[0];
                    _queue.RemoveAt(0);
                    _current = job.Key;
                    _abortCurrent = false;
                }
                Raise(Started, job, 0, 0, null);
                try
                {
                    bool done = job.Value.Run(() => _abortCurrent, (d, t) => Raise(Progress, job, d, t, null));
                    Raise(done ? Completed : Aborted, job, 0, 0, null);
                }
                catch (Exception e)
                {
                    Raise(Error, job, 0, 0, e.Message);
                }
                _current = -1;
            }
            Raise(ProcessCompleted, new KeyValuePair<int, TranscodeJob>(-1, null), 0, 0, null);
        }

        private void Raise(int type, KeyValuePair<int, TranscodeJob> job, long done, long total, string error)
        {
            Action<object> handler = Event;
            if (handler == null)
                return;
            MItem e = new MItemClass();
            e.Properties["Type", Ns] = type;
            e.Properties["ItemID", Ns] = job.Key;
            e.Properties["TimeStamp", Ns] = Environment.TickCount;
            object source;
            lock (_queue)
                _sources.TryGetValue(job.Key, out source);
            if (source != null)
                e.Properties["SourceItem", Ns] = source;
            if (job.Value != null)
            {
                e.Properties["InFile", Ns] = job.Value.InFile;
                e.Properties["OutFile", Ns] = job.Value.OutFile;
                e.Properties["OutFormat", Ns] = (int)job.Value.Format;
            }
            if (total > 0)
            {
                e.Properties["Done", Ns] = (int)done;
                e.Properties["Total", Ns] = (int)total;
            }
            if (error != null)
                e.Properties["ErrorDescription", Ns] = error;
            handler(e);
        }
    }
}
