/*
 * Hands out process-wide ids atomically; the first call returns 1.
 */
using System.Threading;

namespace MailClient.Mac.Scripting
{
    static class UniqueIdGenerator
    {
        static long currentId = 0;
        public static long Next() => Interlocked.Increment(ref currentId);
    }
}
