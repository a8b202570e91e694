using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Completes when the handle is signalled; cancelling the token cancels the task.
        /// </summary>
        public static Task WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => completion.TrySetResult(true), null, Timeout.Infinite, true);
            var cancellation = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
            completion.Task.ContinueWith(t =>
            {
                registration.Unregister(null);
                cancellation.Dispose();
            });
            return completion.Task;
        }
    }
}
