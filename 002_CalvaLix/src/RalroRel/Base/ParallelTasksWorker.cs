using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalroRel.Base
{
    /// <summary>
    /// Runs queued work on the thread pool, no more than a set number at once; the rest wait.
    /// </summary>
    public class ParallelTasksWorker
    {
        private readonly SemaphoreSlim _slots;

        public ParallelTasksWorker(int maxParallel)
        {
            _slots = new SemaphoreSlim(Math.Max(1, maxParallel));
        }

        public void Enqueue(Action work)
        {
            Task.Run(async () =>
            {
                await _slots.WaitAsync().ConfigureAwait(false);
                try
                {
                    work();
                }
                catch
                {
                    // One failed item must not stop the others.
                }
                finally
                {
                    _slots.Release();
                }
            });
        }
    }
}
