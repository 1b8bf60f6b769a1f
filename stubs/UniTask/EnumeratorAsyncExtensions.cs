// Stand-in for UniTask's coroutine support (Cysharp.Threading.Tasks): an IEnumerator stepped once per engine frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class EnumeratorAsyncExtensions
    {
        /// <summary>Steps the routine at the timing's frame hook: null waits a frame, nested routines run inline,
        /// WaitForSeconds waits engine time, an AsyncOperation waits until done.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return UniTask.FromCanceled(cancellationToken);
            var source = new TaskCompletionSource<bool>();
            var stack = new Stack<IEnumerator>();
            stack.Push(enumerator);
            Func<bool> waiting = null;
            var registration = cancellationToken.CanBeCanceled ? cancellationToken.Register(() => source.TrySetCanceled(cancellationToken)) : default;

            bool Step()
            {
                if (source.Task.IsCompleted) return false;
                try
                {
                    if (waiting != null)
                    {
                        if (waiting()) return true;
                        waiting = null;
                    }
                    while (stack.Count > 0)
                    {
                        var top = stack.Peek();
                        if (!top.MoveNext())
                        {
                            stack.Pop();
                            continue;
                        }
                        if (top.Current is IEnumerator nested)
                        {
                            stack.Push(nested);
                            continue;
                        }
                        waiting = WaitFor(top.Current);
                        if (waiting == null || waiting()) return true;
                        waiting = null;
                    }
                }
                catch (Exception e)
                {
                    registration.Dispose();
                    source.TrySetException(e);
                    return false;
                }
                registration.Dispose();
                source.TrySetResult(true);
                return false;
            }

            if (Step()) PlayerLoopRunner.Add(timing, Step);
            return new UniTask(source.Task);
        }

        /// <summary>A "still waiting" check for a yielded value; null means wait for the next frame.</summary>
        private static Func<bool> WaitFor(object current)
        {
            switch (current)
            {
                case null:
                    return null;
                case WaitForSeconds seconds:
                    var until = Time.time + seconds.seconds;
                    return () => Time.time < until;
                case AsyncOperation operation:
                    return () => !operation.isDone;
                // A CustomYieldInstruction lands here and waits exactly one frame whatever its
                // keepWaiting says, and any other unsupported value passes without notice; UniTask
                // polls keepWaiting and logs a warning for unsupported values.
                default:
                    return null;
            }
        }
    }
}
