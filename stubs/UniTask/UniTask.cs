// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTask/UniTask<T> wrap System.Threading.Tasks; awaits resume on the engine's main loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    public enum PlayerLoopTiming
    {
        Initialization = 0,
        LastInitialization = 1,
        EarlyUpdate = 2,
        LastEarlyUpdate = 3,
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        PreUpdate = 6,
        LastPreUpdate = 7,
        Update = 8,
        LastUpdate = 9,
        PreLateUpdate = 10,
        LastPreLateUpdate = 11,
        PostLateUpdate = 12,
        LastPostLateUpdate = 13,
        TimeUpdate = 14,
        LastTimeUpdate = 15
    }

    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime,
        Realtime
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        /// <summary>
        /// A Task may be awaited any number of times here, whereas a real UniTask may be awaited
        /// only once and throws on a second await.
        /// </summary>
        private readonly Task task;

        public UniTask(Task task)
        {
            this.task = task;
        }

        internal Task InnerTask => task ?? Task.CompletedTask;

        public UniTaskStatus Status => StatusOf(task);

        public Awaiter GetAwaiter() => new Awaiter(InnerTask);

        internal static UniTaskStatus StatusOf(Task t)
        {
            if (t == null) return UniTaskStatus.Succeeded;
            switch (t.Status)
            {
                case TaskStatus.RanToCompletion: return UniTaskStatus.Succeeded;
                case TaskStatus.Faulted: return UniTaskStatus.Faulted;
                case TaskStatus.Canceled: return UniTaskStatus.Canceled;
                default: return UniTaskStatus.Pending;
            }
        }

        public override string ToString() => Status.ToString();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task task;

            public Awaiter(Task task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.IsCompleted;

            public void GetResult() => task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => task.GetAwaiter().OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => task.GetAwaiter().UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        public UniTask(Task<T> task)
        {
            this.task = task;
        }

        internal Task<T> InnerTask => task ?? Task.FromResult(default(T));

        public UniTaskStatus Status => UniTask.StatusOf(task);

        public Awaiter GetAwaiter() => new Awaiter(InnerTask);

        public static implicit operator UniTask(UniTask<T> self) => new UniTask(self.InnerTask);

        public override string ToString() => Status.ToString();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task<T> task;

            public Awaiter(Task<T> task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.IsCompleted;

            public T GetResult() => task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => task.GetAwaiter().OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => task.GetAwaiter().UnsafeOnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
