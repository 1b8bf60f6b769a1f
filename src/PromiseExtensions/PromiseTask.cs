/*
 * Bridges RSG promises to UniTask. Each awaitable registers resolve and reject handlers on the
 * promise and uses them to complete a TaskCompletionSource, whose Task is then converted with
 * AsUniTask.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RSG;
using UnityEngine;

namespace PromiseExtensions
{
    internal class PromiseAwaitable
    {
        private TaskCompletionSource<bool> _taskCompletionSource =
            new TaskCompletionSource<bool>();

        public PromiseAwaitable(IPromise promise)
        {
            // The Try setters ignore every call after the first, so the task settles only once.
            promise.Done(OnCompleted, OnRejected);
        }

        private void OnCompleted()
        {
            _taskCompletionSource.TrySetResult(true);
        }

        private void OnRejected(Exception ex)
        {
            // A rejection faults the task, so awaiting the resulting UniTask rethrows ex.
            _taskCompletionSource.TrySetException(ex);
        }

        public Task Run()
        {
            return _taskCompletionSource.Task;
        }
    }

    internal class PromiseAwaitable<T>
    {
        private TaskCompletionSource<T> _taskCompletionSource =
            new TaskCompletionSource<T>();

        public PromiseAwaitable(IPromise<T> promise)
        {
            promise.Done(OnFinished, OnRejected);
        }

        private void OnFinished(T returnValue)
        {
            _taskCompletionSource.TrySetResult(returnValue);
        }

        private void OnRejected(Exception ex)
        {
            _taskCompletionSource.TrySetException(ex);
        }

        public Task<T> Run()
        {
            return _taskCompletionSource.Task;
        }
    }

    public static class PromiseTask
    {
        public static UniTask ToUniTask(this IPromise promise)
        {
            return new PromiseAwaitable(promise).Run().AsUniTask();
        }

        public static UniTask ToUniTask<T>(this IPromise<T> promise)
        {
            // Casting to the non-generic UniTask means callers learn only whether it completed or
            // failed, not the resolved value.
            return (UniTask)new PromiseAwaitable<T>(promise).Run().AsUniTask();
        }
    }
}
