using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Runs posted work one item at a time, in the order posted, on a pool thread and never
    /// inline on the poster's thread. A task that throws is dropped so the queue keeps going.
    /// </summary>
    internal class TaskQueue
    {
        private Queue<WaitCallback> m_Tasks = new Queue<WaitCallback>();
        private bool m_Running;

        public void Post(WaitCallback task)
        {
            lock (m_Tasks)
            {
                m_Tasks.Enqueue(task);
                if (m_Running)
                {
                    return;
                }
                m_Running = true;
            }
            MyThreadPool.Execute(Drain);
        }

        private void Drain(object state)
        {
            while (true)
            {
                WaitCallback task;
                lock (m_Tasks)
                {
                    if (m_Tasks.Count == 0)
                    {
                        m_Running = false;
                        return;
                    }
                    task = m_Tasks.Dequeue();
                }

                try
                {
                    task(null);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    internal static class MyThreadPool
    {
        public static void Execute(WaitCallback work)
        {
            ThreadPool.QueueUserWorkItem(work);
        }
    }

    /// <summary>
    /// The state of an asynchronous socket call: a completion whose socket is no longer the
    /// owner's current one is stale.
    /// </summary>
    internal class AsyncContext
    {
        public AsyncContext(object owner, Socket socket)
        {
            Owner = owner;
            OperatingSocket = socket;
        }

        public object Owner { get; private set; }

        public Socket OperatingSocket { get; private set; }
    }
}
