// Stand-in for UniTask's DOTween support (Cysharp.Threading.Tasks): awaiting tweens.
using System;
using System.Threading;
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public enum TweenCancelBehaviour
    {
        Kill,
        KillWithCompleteCallback,
        Complete,
        CompleteWithSequenceCallback,
        CancelAwait,
        KillAndCancelAwait,
        KillWithCompleteCallbackAndCancelAwait,
        CompleteAndCancelAwait,
        CompleteWithSequenceCallbackAndCancelAwait
    }

    public static class DOTweenAsyncExtensions
    {
        public static UniTask.Awaiter GetAwaiter(this Tween tween) => tween.ToUniTask().GetAwaiter();

        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken) =>
            tween.ToUniTask(TweenCancelBehaviour.Kill, cancellationToken);

        /// <summary>Completes when the tween is killed (which a completed auto-kill tween is).</summary>
        public static UniTask ToUniTask(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill,
            CancellationToken cancellationToken = default) =>
            Await(tween, false, tweenCancelBehaviour, cancellationToken);

        /// <summary>Completes when the tween completes (or is killed before that).</summary>
        public static UniTask AwaitForComplete(this Tween tween, TweenCancelBehaviour tweenCancelBehaviour = TweenCancelBehaviour.Kill,
            CancellationToken cancellationToken = default) =>
            Await(tween, true, tweenCancelBehaviour, cancellationToken);

        private static UniTask Await(Tween tween, bool onComplete, TweenCancelBehaviour behaviour, CancellationToken cancellationToken)
        {
            // In this stub a null tween gives an already finished task, unlike UniTask, which
            // throws ArgumentNullException for it.
            if (tween == null || !tween.IsActive() || (onComplete && tween.IsComplete())) return UniTask.CompletedTask;
            var source = new UniTaskCompletionSource();
            CancellationTokenRegistration registration = default;
            Action finish = () =>
            {
                registration.Dispose();
                source.TrySetResult();
            };
            tween.internalOnKill += finish;
            if (onComplete) tween.internalOnComplete += finish;
            if (cancellationToken.CanBeCanceled)
            {
                registration = cancellationToken.Register(() => Cancel(tween, behaviour, source, cancellationToken));
            }
            return source.Task;
        }

        private static void Cancel(Tween tween, TweenCancelBehaviour behaviour, UniTaskCompletionSource source, CancellationToken token)
        {
            var cancelAwait = behaviour == TweenCancelBehaviour.CancelAwait
                || behaviour == TweenCancelBehaviour.KillAndCancelAwait
                || behaviour == TweenCancelBehaviour.KillWithCompleteCallbackAndCancelAwait
                || behaviour == TweenCancelBehaviour.CompleteAndCancelAwait
                || behaviour == TweenCancelBehaviour.CompleteWithSequenceCallbackAndCancelAwait;
            if (cancelAwait) source.TrySetCanceled(token);
            switch (behaviour)
            {
                case TweenCancelBehaviour.Kill:
                case TweenCancelBehaviour.KillAndCancelAwait:
                    tween.Kill();
                    break;
                case TweenCancelBehaviour.KillWithCompleteCallback:
                case TweenCancelBehaviour.KillWithCompleteCallbackAndCancelAwait:
                    tween.Kill(true);
                    break;
                case TweenCancelBehaviour.Complete:
                case TweenCancelBehaviour.CompleteAndCancelAwait:
                    tween.Complete(false);
                    break;
                case TweenCancelBehaviour.CompleteWithSequenceCallback:
                case TweenCancelBehaviour.CompleteWithSequenceCallbackAndCancelAwait:
                    tween.Complete(true);
                    break;
            }
            source.TrySetResult();
        }
    }
}
