/*
 * Drives a SynchronizationQueue with RecordingCommand instances that add their names to a shared
 * list, and checks the order of runs, what a failure does to later commands, and what disposal
 * does. Each test queues commands with AddCommand, blocks on a command's Wait, and then reads two
 * things: the log, and the CompletionEventArgs that each command kept from its Completed event.
 * The Gate and Started events let a test hold one command inside Execute. Other commands are then
 * queued behind it before it goes on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MailClient.Commands;
using Xunit;

namespace MailClient.Tests.Foundation
{
    public class CommandQueueTests
    {
        /// <summary>
        /// Upper bound for every wait here, so a signal that never comes makes the test go on and
        /// fail instead of hanging. The Gate and abort waits simply fall through after it.
        /// </summary>
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Records its run in a shared log; it can wait for a gate first, throw, or wait until
        /// it is aborted.
        /// </summary>
        private class RecordingCommand : Command
        {
            private readonly string name;
            private readonly List<string> log;
            /// <summary>
            /// Set only by AbortExecution. A command with RunUntilAborted blocks on it inside
            /// Execute, so it leaves that wait only on abort or on timeout.
            /// </summary>
            private readonly ManualResetEvent abortedEvent = new ManualResetEvent(false);

            /// <summary>
            /// Signalled as soon as Execute begins, so a test knows the queue's worker has taken
            /// this command before it adds more.
            /// </summary>
            public ManualResetEvent Started = new ManualResetEvent(false);
            /// <summary>
            /// Optional. When set, Execute waits on it before logging, which keeps the queue busy
            /// until the test sets it.
            /// </summary>
            public ManualResetEvent Gate;
            public bool Throw;
            public bool RunUntilAborted;
            /// <summary>
            /// Filled by the Completed handler registered in the constructor. Tests read its
            /// CompletionStatus and Exception after Wait returns.
            /// </summary>
            public CompletionEventArgs Result;

            public RecordingCommand(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
                Completed += (sender, e) => Result = e;
            }

            public override void Execute(WorkerStatus status)
            {
                Started.Set();
                Gate?.WaitOne(timeout);
                if (RunUntilAborted)
                {
                    abortedEvent.WaitOne(timeout);
                }
                // Locked because Execute runs on the queue's thread, while the test thread reads
                // the same list afterwards.
                lock (log)
                {
                    log.Add(name);
                }
                // Reported before any throw. In the ordering test the queue's Status caption ends
                // as "third", the name the last command passed here.
                status.UpdateStatus(name, "done");
                // Throwing only after logging means a failing command still appears in the log, as
                // the failure test expects.
                if (Throw)
                {
                    throw new InvalidOperationException(name + " failed");
                }
            }

            public override void AbortExecution()
            {
                abortedEvent.Set();
            }
        }

        [Fact]
        public void CommandsRunInTheOrderTheyWereAdded()
        {
            List<string> log = new List<string>();
            RecordingCommand[] commands = { new RecordingCommand("first", log), new RecordingCommand("second", log), new RecordingCommand("third", log) };
            using (SynchronizationQueue queue = new SynchronizationQueue(null, "Test"))
            {
                foreach (RecordingCommand command in commands)
                {
                    queue.AddCommand(command);
                }
                // Waiting on the last command is enough, since the log is then expected to hold
                // all three names in the order they were added.
                commands[2].Wait();
                Assert.Equal(new[] { "first", "second", "third" }, log);
                foreach (RecordingCommand command in commands)
                {
                    Assert.Equal(CompletionStatus.RanToCompletion, command.Result.CompletionStatus);
                }
                Assert.Equal("third", queue.Status.Caption);
            }
        }

        [Fact]
        public void AFailedCommandAbortsTheCommandsQueuedAfterIt()
        {
            List<string> log = new List<string>();
            ManualResetEvent gate = new ManualResetEvent(false);
            RecordingCommand blocking = new RecordingCommand("blocking", log) { Gate = gate };
            RecordingCommand failing = new RecordingCommand("failing", log) { Throw = true };
            RecordingCommand later = new RecordingCommand("later", log);
            using (SynchronizationQueue queue = new SynchronizationQueue(null, "Test"))
            {
                queue.AddCommand(blocking);
                // Ensures failing and later are queued behind a command that is already running,
                // not racing it for the worker.
                Assert.True(blocking.Started.WaitOne(timeout));
                queue.AddCommand(failing);
                queue.AddCommand(later);
                gate.Set();
                // Only later is waited on. It ends as Aborted without running, which is why its
                // name is missing from the log.
                later.Wait();

                Assert.Equal(new[] { "blocking", "failing" }, log);
                Assert.Equal(CompletionStatus.Faulted, failing.Result.CompletionStatus);
                Assert.Equal("failing failed", failing.Result.Exception.Message);
                Assert.Equal(CompletionStatus.Aborted, later.Result.CompletionStatus);

                // The queue goes on with commands added after the failure.
                RecordingCommand next = new RecordingCommand("next", log);
                queue.AddCommand(next);
                next.Wait();
                Assert.Equal(CompletionStatus.RanToCompletion, next.Result.CompletionStatus);
            }
        }

        [Fact]
        public void DisposingTheQueueAbortsTheRunningAndThePendingCommands()
        {
            List<string> log = new List<string>();
            RecordingCommand running = new RecordingCommand("running", log) { RunUntilAborted = true };
            RecordingCommand pending = new RecordingCommand("pending", log);
            // No using block, because the test disposes the queue in the middle of a run and then
            // tries AddCommand on it.
            SynchronizationQueue queue = new SynchronizationQueue(null, "Test");
            queue.AddCommand(running);
            Assert.True(running.Started.WaitOne(timeout));
            queue.AddCommand(pending);
            // running is blocked inside Execute at this point. The test expects disposal to abort
            // it, which releases its wait through AbortExecution, and to abort pending before it
            // starts.
            queue.Dispose();

            running.Wait();
            pending.Wait();
            Assert.True(running.IsAborted());
            Assert.Equal(CompletionStatus.Aborted, running.Result.CompletionStatus);
            Assert.Equal(CompletionStatus.Aborted, pending.Result.CompletionStatus);
            // running still logs its name, because Execute carries on after the abort event is
            // set. pending never reaches Execute.
            Assert.Equal(new[] { "running" }, log);
            Assert.Throws<ObjectDisposedException>(() => queue.AddCommand(new RecordingCommand("late", log)));
        }
    }
}
