using System;
using System.Collections.Generic;
using System.Threading;
using LogDebug;

namespace QueueScheduler
{
    /// <summary>
    /// A job run by ADSThreadPool; StopWork is called when DoWork outlives its time limit.
    /// </summary>
    public interface QueueWorker
    {
        void DoWork();
        void StopWork();
    }

    /// <summary>
    /// Runs queued workers one after another on one pool thread, between StartPool and EndPool.
    /// </summary>
    public class ADSThreadPool
    {
        private class WorkItem
        {
            public QueueWorker m_Worker;
            public int m_Timeout;
        }

        private Queue<WorkItem> m_Queue = new Queue<WorkItem>();
        private object m_Lock = new object();
        private Thread m_PoolThread = null;
        private bool m_IsRunning = false;

        public void StartPool()
        {
            lock (m_Lock)
            {
                if (m_IsRunning)
                {
                    return;
                }
                m_IsRunning = true;
                m_PoolThread = new Thread(RunQueue);
                m_PoolThread.IsBackground = true;
                m_PoolThread.Start();
            }
            Log.i("[ADSThreadPool] StartPool(): the pool is started.");
        }

        public void EndPool()
        {
            lock (m_Lock)
            {
                m_IsRunning = false;
                m_Queue.Clear();
                Monitor.PulseAll(m_Lock);
            }
            Log.i("[ADSThreadPool] EndPool(): the pool is ended.");
        }

        /// <summary>
        /// Queues a worker; a timeout of 0 or less waits for DoWork without limit.
        /// </summary>
        public void AddWork(QueueWorker _worker, int _timeout)
        {
            lock (m_Lock)
            {
                m_Queue.Enqueue(new WorkItem() { m_Worker = _worker, m_Timeout = _timeout });
                Monitor.PulseAll(m_Lock);
            }
            StartPool();
        }

        private void RunQueue()
        {
            while (true)
            {
                WorkItem item = null;
                lock (m_Lock)
                {
                    while (m_IsRunning && m_Queue.Count == 0)
                    {
                        Monitor.Wait(m_Lock);
                    }
                    if (!m_IsRunning)
                    {
                        return;
                    }
                    item = m_Queue.Dequeue();
                }

                Thread worker = new Thread(() =>
                {
                    try
                    {
                        item.m_Worker.DoWork();
                    }
                    catch (Exception ex)
                    {
                        Log.e("[ADSThreadPool] RunQueue(): DoWork exception.", ex);
                    }
                });
                worker.IsBackground = true;
                worker.Start();
                if (item.m_Timeout > 0)
                {
                    if (!worker.Join(item.m_Timeout))
                    {
                        Log.w("[ADSThreadPool] RunQueue(): the work is timeout, stop it.");
                        item.m_Worker.StopWork();
                        worker.Join();
                    }
                }
                else
                {
                    worker.Join();
                }
            }
        }
    }
}
