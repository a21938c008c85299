/*
 * Contract for a named startable, stoppable task that reports progress and completion.
 */
using System;

namespace MailClient.Data
{
    public interface Job
    {
        event EventHandler<ProgressEventArgs> ProgressChanged;
        event EventHandler Completed;

        string Name { get; }

        void Start();
        void Stop();
    }
}
