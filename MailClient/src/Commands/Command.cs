using System;
using System.Threading;

namespace MailClient.Commands
{
    /// <summary>
    /// A unit of work that a SynchronizationQueue runs on its worker thread. Enqueue marks it
    /// pending; Process runs Execute once and raises Completed with how it ended; Wait blocks
    /// until then. Abort stops it: a pending command completes as aborted at once and never runs,
    /// a running one is told through AbortExecution and IsAborted.
    /// </summary>
    public abstract class Command
    {
        private enum CommandState
        {
            Created,
            Queued,
            Running,
            Completed
        }

        private readonly object sync = new object();
        private readonly ManualResetEvent completedEvent = new ManualResetEvent(true);
        private CommandState state = CommandState.Created;
        private volatile bool aborted;

        /// <summary>
        /// Raised once when the command has ended, before Wait returns; the sender is the command.
        /// </summary>
        public event EventHandler<CompletionEventArgs> Completed;

        /// <summary>
        /// Does the work. An exception thrown here ends the command as Faulted, unless the command
        /// has been aborted.
        /// </summary>
        public abstract void Execute(WorkerStatus status);

        /// <summary>
        /// Called on the aborting thread when a running command is aborted, so the command can
        /// break off a blocking operation.
        /// </summary>
        public virtual void AbortExecution()
        {
        }

        public bool IsAborted()
        {
            return aborted;
        }

        /// <summary>
        /// Marks the command pending, so Wait blocks until it has completed.
        /// </summary>
        public void Enqueue()
        {
            lock (sync)
            {
                if (state == CommandState.Created)
                {
                    state = CommandState.Queued;
                    completedEvent.Reset();
                }
            }
        }

        public void Abort()
        {
            bool running;
            bool pending;
            lock (sync)
            {
                if (state == CommandState.Completed)
                {
                    return;
                }
                // AbortExecution is called once, however often a running command is aborted.
                running = state == CommandState.Running && !aborted;
                pending = state == CommandState.Queued;
                aborted = true;
                if (pending)
                {
                    state = CommandState.Completed;
                }
            }
            if (running)
            {
                AbortExecution();
            }
            else if (pending)
            {
                complete(new CompletionEventArgs(CompletionStatus.Aborted));
            }
        }

        /// <summary>
        /// Runs the command on the calling thread unless it has already completed or been aborted.
        /// </summary>
        /// <returns>false when the command failed, true otherwise.</returns>
        public bool Process(WorkerStatus status)
        {
            bool abortedBeforeStart;
            lock (sync)
            {
                if (state == CommandState.Completed)
                {
                    return true;
                }
                abortedBeforeStart = aborted;
                state = aborted ? CommandState.Completed : CommandState.Running;
            }
            if (abortedBeforeStart)
            {
                complete(new CompletionEventArgs(CompletionStatus.Aborted));
                return true;
            }

            CompletionEventArgs result;
            try
            {
                Execute(status);
                result = new CompletionEventArgs(aborted ? CompletionStatus.Aborted : CompletionStatus.RanToCompletion);
            }
            catch (System.Exception) when (aborted)
            {
                result = new CompletionEventArgs(CompletionStatus.Aborted);
            }
            catch (System.Exception exception)
            {
                status.ReportException(exception);
                result = new CompletionEventArgs(exception);
            }
            lock (sync)
            {
                state = CommandState.Completed;
            }
            complete(result);
            return result.CompletionStatus != CompletionStatus.Faulted;
        }

        /// <summary>
        /// Blocks until the command has completed; returns at once for a command never enqueued.
        /// </summary>
        public void Wait()
        {
            completedEvent.WaitOne();
        }

        private void complete(CompletionEventArgs e)
        {
            try
            {
                EventHandler<CompletionEventArgs> handler = Completed;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            finally
            {
                completedEvent.Set();
            }
        }
    }
}
