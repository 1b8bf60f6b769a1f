// Stand-in for RSG promises (C-Sharp-Promise): Promise, Promise<T>, resolved/rejected synchronously.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class PromiseCancelledException : Exception
    {
        public PromiseCancelledException()
        {
        }

        public PromiseCancelledException(string message) : base(message)
        {
        }
    }

    public class PromiseStateException : Exception
    {
        public PromiseStateException(string message) : base(message)
        {
        }
    }

    public interface IRejectable
    {
        void Reject(Exception ex);
    }

    /// <summary>
    /// RSG's pending-promise interface also declares an Id and ReportProgress, while this one
    /// offers only settling.
    /// </summary>
    public interface IPendingPromise : IRejectable
    {
        void Resolve();
    }

    public interface IPendingPromise<PromisedT> : IRejectable
    {
        void Resolve(PromisedT value);
    }

    /// <summary>
    /// Declares only part of RSG's IPromise: its progress callbacks and the ThenAll, ThenRace and
    /// ThenSequence members are not declared here.
    /// </summary>
    public interface IPromise
    {
        PromiseState CurState { get; }
        IPromise WithName(string name);
        void Done(Action onResolved, Action<Exception> onRejected);
        void Done(Action onResolved);
        void Done();
        IPromise Catch(Action<Exception> onRejected);
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved);
        IPromise Then(Action onResolved, Action<Exception> onRejected);
        IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise Finally(Action onComplete);
        IPromise ContinueWith(Func<IPromise> onComplete);
    }

    /// <summary>
    /// Like the untyped interface, lacks RSG's progress callbacks and its ThenAll and ThenRace
    /// members.
    /// </summary>
    public interface IPromise<PromisedT>
    {
        PromiseState CurState { get; }
        IPromise<PromisedT> WithName(string name);
        void Done(Action<PromisedT> onResolved, Action<Exception> onRejected);
        void Done(Action<PromisedT> onResolved);
        void Done();
        IPromise Catch(Action<Exception> onRejected);
        IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected);
        IPromise Then(Action<PromisedT> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform);
        IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected);
        IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected);
        IPromise<PromisedT> Finally(Action onComplete);
    }

    /// <summary>Shared settle-and-notify machinery: handlers run synchronously on settlement (or at once if settled).</summary>
    public abstract class PromiseBase
    {
        private List<Action> handlers = new List<Action>();
        protected Exception rejectionException;

        public PromiseState CurState { get; protected set; }
        /// <summary>
        /// Set only by WithName on this promise itself. Each promise returned by Then, Catch,
        /// Finally and the like starts unnamed, whereas RSG gives such results the name of the
        /// promise they come from.
        /// </summary>
        public string Name { get; protected set; }

        protected void Settle(PromiseState state)
        {
            if (CurState != PromiseState.Pending)
                throw new PromiseStateException($"Attempt to settle a promise that is already in state {CurState}; new state {state}.");
            CurState = state;
            var toRun = handlers;
            handlers = null;
            foreach (var h in toRun) h();
        }

        protected void WhenSettled(Action handler)
        {
            if (CurState == PromiseState.Pending) handlers.Add(handler);
            else handler();
        }

        internal Exception RejectionException => rejectionException;
    }

    /// <summary>
    /// Unlike RSG's Promise, this carries no Id, never reports progress and is never tracked, so
    /// there is no list of pending promises to inspect.
    /// </summary>
    public class Promise : PromiseBase, IPromise, IPendingPromise
    {
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action, Action<Exception>> resolver) : this()
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        internal static void PropagateUnhandledException(object sender, Exception ex)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(ex));
        }

        public void Resolve() => Settle(PromiseState.Resolved);

        public void Reject(Exception ex)
        {
            if (CurState == PromiseState.Pending) rejectionException = ex;
            Settle(PromiseState.Rejected);
        }

        public IPromise WithName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>Calls onResolved/onRejected when settled; an exception in them rejects 'next'.</summary>
        internal void Handle(Action onResolved, Action<Exception> onRejected, IRejectable next)
        {
            WhenSettled(() =>
            {
                try
                {
                    if (CurState == PromiseState.Resolved) onResolved();
                    else onRejected(rejectionException);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                }
            });
        }

        public void Done(Action onResolved, Action<Exception> onRejected) =>
            Then(onResolved, onRejected).Catch(ex => PropagateUnhandledException(this, ex));

        public void Done(Action onResolved) => Then(onResolved).Catch(ex => PropagateUnhandledException(this, ex));

        public void Done() => Catch(ex => PropagateUnhandledException(this, ex));

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(result.Resolve, ex =>
            {
                onRejected(ex);
                result.Resolve();
            }, result);
            return result;
        }

        public IPromise Then(Action onResolved) => Then(onResolved, null);

        public IPromise Then(Func<IPromise> onResolved) => Then(onResolved, null);

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved) => Then(onResolved, null);

        /// <summary>A rejection handler: with no onRejected the result is rejected too, otherwise it recovers.</summary>
        internal static Action<Exception> RejectOrRecover(Promise result, Action<Exception> onRejected) => ex =>
        {
            if (onRejected == null)
            {
                result.Reject(ex);
                return;
            }
            onRejected(ex);
            result.Resolve();
        };

        public IPromise Then(Action onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(() =>
            {
                onResolved?.Invoke();
                result.Resolve();
            }, Promise.RejectOrRecover(result, onRejected), result);
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(() =>
            {
                if (onResolved == null)
                {
                    result.Resolve();
                    return;
                }
                onResolved().Then(result.Resolve, result.Reject);
            }, Promise.RejectOrRecover(result, onRejected), result);
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved, Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            var result = new Promise<ConvertedT>();
            Handle(() => onResolved().Then(result.Resolve, result.Reject), ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex).Then(result.Resolve, result.Reject);
            }, result);
            return result;
        }

        public IPromise Finally(Action onComplete)
        {
            var result = new Promise();
            Handle(() =>
            {
                onComplete();
                result.Resolve();
            }, ex =>
            {
                onComplete();
                result.Reject(ex);
            }, result);
            return result;
        }

        public IPromise ContinueWith(Func<IPromise> onComplete)
        {
            var result = new Promise();
            Handle(() => onComplete().Then(result.Resolve, result.Reject), _ => onComplete().Then(result.Resolve, result.Reject), result);
            return result;
        }

        public static IPromise Resolved()
        {
            var p = new Promise();
            p.Resolve();
            return p;
        }

        public static IPromise Rejected(Exception ex)
        {
            var p = new Promise();
            p.Reject(ex);
            return p;
        }

        public static IPromise All(params IPromise[] promises) => All((IEnumerable<IPromise>)promises);

        /// <summary>Resolves when every promise has resolved; rejects with the first rejection.</summary>
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            if (list.Count == 0) return Resolved();
            var result = new Promise();
            var remaining = list.Count;
            foreach (var p in list)
            {
                p.Then(() =>
                {
                    remaining--;
                    if (remaining == 0 && result.CurState == PromiseState.Pending) result.Resolve();
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending) result.Reject(ex);
                });
            }
            return result;
        }

        /// <summary>Settles like the first of the promises to settle.</summary>
        public static IPromise Race(params IPromise[] promises)
        {
            if (promises.Length == 0) throw new InvalidOperationException("At least 1 input promise must be provided for Race");
            var result = new Promise();
            foreach (var p in promises)
            {
                p.Then(() =>
                {
                    if (result.CurState == PromiseState.Pending) result.Resolve();
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending) result.Reject(ex);
                });
            }
            return result;
        }

        /// <summary>Runs the promise factories one after another.</summary>
        public static IPromise Sequence(params Func<IPromise>[] fns) => Sequence((IEnumerable<Func<IPromise>>)fns);

        public static IPromise Sequence(IEnumerable<Func<IPromise>> fns)
        {
            IPromise chain = Resolved();
            foreach (var fn in fns) chain = chain.Then(fn);
            return chain;
        }
    }

    /// <summary>
    /// As with the untyped promise, there is no Id, progress reporting or pending-promise tracking
    /// here, unlike RSG.
    /// </summary>
    public class Promise<PromisedT> : PromiseBase, IPromise<PromisedT>, IPendingPromise<PromisedT>
    {
        private PromisedT value;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action<PromisedT>, Action<Exception>> resolver) : this()
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public void Resolve(PromisedT resolvedValue)
        {
            if (CurState == PromiseState.Pending) value = resolvedValue;
            Settle(PromiseState.Resolved);
        }

        public void Reject(Exception ex)
        {
            if (CurState == PromiseState.Pending) rejectionException = ex;
            Settle(PromiseState.Rejected);
        }

        public IPromise<PromisedT> WithName(string name)
        {
            Name = name;
            return this;
        }

        private void Handle(Action<PromisedT> onResolved, Action<Exception> onRejected, IRejectable next)
        {
            WhenSettled(() =>
            {
                try
                {
                    if (CurState == PromiseState.Resolved) onResolved(value);
                    else onRejected(rejectionException);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                }
            });
        }

        public void Done(Action<PromisedT> onResolved, Action<Exception> onRejected) =>
            Then(onResolved, onRejected).Catch(ex => Promise.PropagateUnhandledException(this, ex));

        public void Done(Action<PromisedT> onResolved) => Then(onResolved).Catch(ex => Promise.PropagateUnhandledException(this, ex));

        public void Done() => Catch(ex => Promise.PropagateUnhandledException(this, ex));

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(_ => result.Resolve(), ex =>
            {
                onRejected(ex);
                result.Resolve();
            }, result);
            return result;
        }

        public IPromise<PromisedT> Catch(Func<Exception, PromisedT> onRejected)
        {
            var result = new Promise<PromisedT>();
            Handle(result.Resolve, ex => result.Resolve(onRejected(ex)), result);
            return result;
        }

        public IPromise Then(Action<PromisedT> onResolved) => Then(onResolved, null);

        public IPromise Then(Func<PromisedT, IPromise> onResolved) => Then(onResolved, null);

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved) => Then(onResolved, null);

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, ConvertedT> transform) =>
            Then(v => Promise<ConvertedT>.Resolved(transform(v)));

        public IPromise Then(Action<PromisedT> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(v =>
            {
                onResolved?.Invoke(v);
                result.Resolve();
            }, Promise.RejectOrRecover(result, onRejected), result);
            return result;
        }

        public IPromise Then(Func<PromisedT, IPromise> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            Handle(v => onResolved(v).Then(result.Resolve, result.Reject), Promise.RejectOrRecover(result, onRejected), result);
            return result;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved,
            Func<Exception, IPromise<ConvertedT>> onRejected)
        {
            var result = new Promise<ConvertedT>();
            Handle(v => onResolved(v).Then(result.Resolve, result.Reject), ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                onRejected(ex).Then(result.Resolve, result.Reject);
            }, result);
            return result;
        }

        public IPromise<PromisedT> Finally(Action onComplete)
        {
            var result = new Promise<PromisedT>();
            Handle(v =>
            {
                onComplete();
                result.Resolve(v);
            }, ex =>
            {
                onComplete();
                result.Reject(ex);
            }, result);
            return result;
        }

        public static IPromise<PromisedT> Resolved(PromisedT promisedValue)
        {
            var p = new Promise<PromisedT>();
            p.Resolve(promisedValue);
            return p;
        }

        public static IPromise<PromisedT> Rejected(Exception ex)
        {
            var p = new Promise<PromisedT>();
            p.Reject(ex);
            return p;
        }

        public static IPromise<IEnumerable<PromisedT>> All(params IPromise<PromisedT>[] promises) =>
            All((IEnumerable<IPromise<PromisedT>>)promises);

        /// <summary>Resolves with all values (in order) once every promise has resolved.</summary>
        public static IPromise<IEnumerable<PromisedT>> All(IEnumerable<IPromise<PromisedT>> promises)
        {
            var list = promises.ToList();
            var values = new PromisedT[list.Count];
            var result = new Promise<IEnumerable<PromisedT>>();
            if (list.Count == 0)
            {
                result.Resolve(values);
                return result;
            }
            var remaining = list.Count;
            for (var i = 0; i < list.Count; i++)
            {
                var index = i;
                list[i].Then(v =>
                {
                    values[index] = v;
                    remaining--;
                    if (remaining == 0 && result.CurState == PromiseState.Pending) result.Resolve(values);
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending) result.Reject(ex);
                });
            }
            return result;
        }
    }
}
