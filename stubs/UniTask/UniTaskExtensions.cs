// Stand-in for UniTask's extensions (Cysharp.Threading.Tasks.UniTaskExtensions): Forget, Task conversions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Observe(task.InnerTask);

        public static void Forget<T>(this UniTask<T> task) => Observe(task.InnerTask);

        private static void Observe(Task task)
        {
            if (task.IsCompletedSuccessfully) return;
            if (task.IsCompleted)
            {
                if (task.IsFaulted) UniTaskLog.Unhandled(task.Exception);
                return;
            }
            task.ContinueWith(t =>
            {
                if (t.IsFaulted) UniTaskLog.Unhandled(t.Exception);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>Awaiting a sequence of tasks awaits them all and gives their results in order.</summary>
        public static UniTask<T[]>.Awaiter GetAwaiter<T>(this IEnumerable<UniTask<T>> tasks) => UniTask.WhenAll(tasks).GetAwaiter();

        public static Task AsTask(this UniTask task) => task.InnerTask;

        public static Task<T> AsTask<T>(this UniTask<T> task) => task.InnerTask;

        /// <summary>
        /// useCurrentSynchronizationContext is ignored here; UniTask uses it to choose whether
        /// completion resumes on the caller's synchronization context.
        /// </summary>
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true) => new UniTask<T>(task);

    }
}
