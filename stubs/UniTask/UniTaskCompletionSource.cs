// Stand-in for UniTask's completion sources (Cysharp.Threading.Tasks): built on TaskCompletionSource.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly TaskCompletionSource<bool> source = new TaskCompletionSource<bool>();

        public UniTask Task => new UniTask(source.Task);

        public bool TrySetResult() => source.TrySetResult(true);

        public bool TrySetException(Exception exception) => source.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => source.TrySetCanceled(cancellationToken);
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(source.Task);

        public bool TrySetResult(T result) => source.TrySetResult(result);

        public bool TrySetException(Exception exception) => source.TrySetException(exception);

        public bool TrySetCanceled(CancellationToken cancellationToken = default) => source.TrySetCanceled(cancellationToken);
    }
}
