using System.Threading.Tasks;

namespace IntegrationClients.Http
{
    /// <summary>
    /// Synchroniczny most dla kodu, który nie jest async.
    /// Klienci wywołują await z ConfigureAwait(false).
    /// </summary>
    public static class TaskSyncExtensions
    {
        /// <summary>
        /// Blocks the calling thread; safe against deadlocks only because the awaited code uses
        /// ConfigureAwait(false). Exceptions come out unwrapped, not as AggregateException.
        /// </summary>
        public static T WaitResult<T>(this Task<T> task) => task.GetAwaiter().GetResult();
        public static void WaitResult(this Task task) => task.GetAwaiter().GetResult();
    }
}
