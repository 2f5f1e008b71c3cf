/*
 * Runs one dedicated thread that drains a queue of data-store change tasks. Each task's item list
 * goes to the INPDSEventHandler method that matches its event type. Callers enqueue under a lock
 * and then signal an auto-reset event. The worker takes one task per pass and waits up to a second
 * when it finds nothing. The loop ends when the WPF dispatcher thread is gone, when Dispose nulls
 * the queue, or when WaitOne hits the closed handle.
 */
using System;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.MPlatform.MItems;
using System.Threading;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// One NPDSQueuedEventWorker has one thread having a queue. It's used to process the data store data changed event.
    /// </summary>
    public class NPDSQueuedEventWorker : IDisposable
    {
        public delegate void NoParamDelegate();

        public class DSEventWorkerTask
        {
            public ENPDSEventType eventType;
            public List<IMItem> items = null;
        }
 
        /// <summary>
        /// An auto-reset event can collapse several Set calls into one wake-up. No task is lost,
        /// because the worker rechecks the queue on every pass.
        /// </summary>
        private readonly EventWaitHandle m_WaitHandle = new AutoResetEvent(false);
        
        /// <summary>
        /// Guards m_TaskQueue, including Dispose setting it to null.
        /// </summary>
        private readonly object m_Lock = new object();

        private Queue<DSEventWorkerTask> m_TaskQueue = new Queue<DSEventWorkerTask>();
        private Thread m_WorkerThread;
        private INPDSEventHandler m_DSEventHandler;

        public NPDSQueuedEventWorker(INPDSEventHandler dsEventHandler, ThreadPriority priority, string name)
        {
            m_DSEventHandler = dsEventHandler;

            m_WorkerThread = new Thread(Work);
            // Pre-increment numbers the first worker 1, so a name of "X" gives
            // "DataStoreEventHandlerQueue_1X".
            m_WorkerThread.Name = "DataStoreEventHandlerQueue_" + ++g_WorkerCount + name;
            m_WorkerThread.Priority = priority;
            m_WorkerThread.Start();
        }

        /// <summary>
        /// Must not be called after Dispose, which sets the queue to null.
        /// </summary>
        public void EnqueueTask(DSEventWorkerTask task)
        {
            lock (m_Lock)
            {
                m_TaskQueue.Enqueue(task);
            }
            // Signalled outside the lock, so the worker may wake while the enqueuing thread is
            // still returning.
            m_WaitHandle.Set();
        }

        static int g_WorkerCount;

        private void Work()
        {
            DSEventWorkerTask task = null;

            // Without Dispose, the worker stops only once the application's dispatcher thread is
            // no longer alive.
            while (System.Windows.Application.Current != null
                && System.Windows.Application.Current.Dispatcher != null
                && System.Windows.Application.Current.Dispatcher.Thread != null
                && System.Windows.Application.Current.Dispatcher.Thread.IsAlive)
            {
                lock (m_Lock)
                {
                    if (m_TaskQueue == null)
                        break;

                    if (m_TaskQueue.Count > 0)
                        task = m_TaskQueue.Dequeue();
                    else
                        task = null;
                }

                // A dequeued task with null items is discarded without calling the handler. The
                // loop then falls into the wait branch.
                if (task != null && task.items != null)
                {
                    try
                    {
                        // Any event type other than these three is dequeued and ignored.
                        switch (task.eventType)
                        {
                            case ENPDSEventType.ItemsAdded:
                                m_DSEventHandler.DSItemsAdded(task.items);
                                break;
                            case ENPDSEventType.ItemsUpdated:
                                m_DSEventHandler.DSItemsUpdated(task.items);
                                break;
                            case ENPDSEventType.ItemsDeleted:
                                m_DSEventHandler.DSItemsDeleted(task.items);
                                break;
                        }
                    }
                    catch (System.Runtime.InteropServices.InvalidComObjectException e)
                    {
                        // When the queue is already null, a COM object error ends the loop without
                        // logging. Otherwise it is logged and processing continues.
                        lock (m_Lock)
                        {
                            if (m_TaskQueue == null)
                                break;
                        }

                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                    }
                    catch (Exception e)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                    }

                    task = null;
                }
                else
                {
                    try
                    {
                        // The one-second timeout rechecks dispatcher liveness even when no task
                        // arrives.
                        m_WaitHandle.WaitOne(1000);
                    }
                    catch (ObjectDisposedException)
                    {
                        // The handle is closed by Dispose, so the worker stops.
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Dispose does not wait for the thread. A handler call that is already running can
            // finish after Dispose returns.
            if (m_WorkerThread.IsAlive)
            {
                lock (m_Lock)
                {
                    // Any pending tasks are dropped, and the worker breaks at its next locked
                    // check of the queue.
                    m_TaskQueue = null;
                }

                // Any later WaitOne call throws ObjectDisposedException, which ends the loop.
                m_WaitHandle.Close();
            }
        }

    }
}
