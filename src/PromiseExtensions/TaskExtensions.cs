/*
 * Converts Tasks and Unity AsyncOperations into RSG promises. Task continuations run on the
 * caller's synchronization context. Faults are unwrapped from AggregateException, cancellation
 * becomes PromiseCancelledException, and success resolves the promise.
 */
using System;
using System.Threading.Tasks;
using RSG;
using UnityEngine;

namespace PromiseExtensions
{
    public static class TaskExtensions
    {
        public static IPromise AsPromise(this Task taskToUseAsPromise)
        {
            var promise = new Promise();

            try
            {
                // FromCurrentSynchronizationContext throws InvalidOperationException when the
                // calling thread has no context; the catch below turns that into a rejected
                // promise.
                taskToUseAsPromise.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Exception ex = t.Exception;
                        // Unwraps to the innermost first exception:
                        // AggregateException(AggregateException(IOException)) rejects with the
                        // IOException.
                        while (ex is AggregateException && ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                        }
                        promise.Reject(ex);
                    }
                    else if (t.IsCanceled)
                    {
                        promise.Reject(new PromiseCancelledException());
                    }
                    else
                    {
                        promise.Resolve();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                // Rejects only if the promise has not already been settled.
                if (promise.CurState == PromiseState.Pending)
                {
                    promise.Reject(ex);
                }
            }

            return promise;
        }

        public static IPromise<TaskT> AsPromise<TaskT>(this Task<TaskT> taskToUseAsPromise)
        {
            var promise = new Promise<TaskT>();

            // Unlike the non-generic overload, nothing catches a failure to schedule here, so the
            // exception reaches the caller.
            taskToUseAsPromise.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Exception ex = t.Exception;
                    while (ex is AggregateException && ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    promise.Reject(ex);
                }
                else if (t.IsCanceled)
                {
                    promise.Reject(new PromiseCancelledException());
                }
                else
                {
                    promise.Resolve(t.Result);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            return promise;
        }

        public static IPromise<AsyncOperation> AsPromise(this AsyncOperation asyncOp)
        {
            var promise = new Promise<AsyncOperation>();

            // Resolves with the operation itself when its completed event fires; this promise is
            // never rejected.
            asyncOp.completed += (AsyncOperation op) =>
            {
                promise.Resolve(op);
            };

            return promise;
        }
    }
}
