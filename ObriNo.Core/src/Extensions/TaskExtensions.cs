using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;

namespace ObriNo.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited; a fault it ends with is logged, not lost.
        /// </summary>
        public static void NotAwaited(this Task task, ILogger logger)
        {
            task.ContinueWith(t => logger.Error("A task that was not awaited failed", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
