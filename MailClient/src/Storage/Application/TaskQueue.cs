/*
 * Runs queued actions one at a time, in the order they were enqueued, on a single background
 * thread. Enqueue adds to a concurrent queue and signals an auto-reset event. The worker empties
 * the queue and then blocks on the event until the next signal. Dispose sets the stop flag, wakes
 * the worker and waits for it to exit.
 */
using System;
using System.Threading;

using MailClient.Collections.Concurrent;

namespace MailClient.Storage.Application
{
    public class TaskQueue : IDisposable
    {
        private Thread thread;
        private AutoResetEvent wakeupEvent;
        private ConcurrentQueue<Action> queue;
        /// <summary>
        /// Volatile, so the worker loop sees a value written by Dispose on another thread.
        /// </summary>
        private volatile bool stop;

        public TaskQueue()
        {
            queue = new ConcurrentQueue<Action>();
            wakeupEvent = new AutoResetEvent(false);

            this.thread = new Thread(() =>
            {
                while (!stop)
                {
                    Action action;

                    while (queue.TryDequeue(out action))
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception)
                        {
                            // A failing action must not end the worker thread or stop later actions.
                        }
                    }

                    // Reached only once the queue is empty. A Set that arrived while the queue was
                    // being emptied leaves the event signalled, so this returns at once and the
                    // queue is checked again.
                    wakeupEvent.WaitOne();
                }
            });

            // A background thread, so a live queue does not keep the process running.
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        ~TaskQueue()
        {
            Dispose();
        }

        public void Enqueue(Action action)
        {
            // The worker thread itself may still enqueue after stop is set, so an action that runs
            // during shutdown and queues follow-up work does not throw.
            if(stop && Thread.CurrentThread != thread)
                throw new ObjectDisposedException("TaskQueue");

            queue.Enqueue(action);
            wakeupEvent.Set();
        }

        public void Dispose()
        {
            if (!stop)
            {
                stop = true;
                wakeupEvent.Set();
                thread.Join();
            }
        }
    }
}
