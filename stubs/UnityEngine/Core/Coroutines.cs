// Stand-in for the engine's coroutines, yield instructions, AsyncOperation and Invoke (UnityEngine), stepped by the headless frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float until = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                Reset();
                return false;
            }
        }

        public override void Reset() => until = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Wait wait;
        internal int frame;
        internal float until;
        internal Func<bool> condition;

        internal Coroutine() { }
    }

    /// <summary>An operation that completes over the following frames; isDone/progress/completed.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;
        private bool done;
        private float progressValue;

        public virtual bool isDone => done;
        public virtual float progress => done ? 1f : progressValue;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value?.Invoke(this);
                else completedHandlers += value;
            }
            remove => completedHandlers -= value;
        }

        internal void SetProgress(float value) => progressValue = value;

        /// <summary>Stand-in: marks the operation done and fires completed (once).</summary>
        internal void Finish()
        {
            if (done) return;
            done = true;
            progressValue = 1f;
            var handlers = completedHandlers;
            completedHandlers = null;
            if (handlers == null) return;
            foreach (Action<AsyncOperation> h in handlers.GetInvocationList())
            {
                try
                {
                    h(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, EndOfFrame, Fixed }
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Fixed, Condition }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Reset() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || owner.gameObjectField == null || !owner.gameObjectField.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{(owner is null ? "null" : owner.name)}' is inactive!");
                return null;
            }
            World.Hook();
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                c.frame = Time.frameCount;
                switch (top.Current)
                {
                    case null:
                        c.wait = Wait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        c.wait = Wait.Seconds;
                        c.until = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        c.wait = Wait.Fixed;
                        return;
                    case Coroutine other:
                        c.wait = Wait.Condition;
                        c.condition = () => other.done;
                        return;
                    case AsyncOperation op:
                        c.wait = Wait.Condition;
                        c.condition = () => op.isDone;
                        return;
                    // A yielded Task holds the coroutine here until the task completes; Unity has
                    // no special case for Task and resumes the coroutine after one frame, as it
                    // does for any object it does not know.
                    case Task task:
                        c.wait = Wait.Condition;
                        c.condition = () => task.IsCompleted;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        c.wait = Wait.NextFrame;
                        return;
                }
            }
        }

        internal static void Tick(Phase phase)
        {
            if (running.Count == 0) return;
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null)
                {
                    Finish(c);
                    continue;
                }
                bool ready;
                switch (c.wait)
                {
                    case Wait.NextFrame:
                        ready = phase == Phase.Update && Time.frameCount > c.frame;
                        break;
                    case Wait.Seconds:
                        ready = phase == Phase.Update && Time.frameCount > c.frame && Time.time >= c.until;
                        break;
                    case Wait.EndOfFrame:
                        ready = phase == Phase.EndOfFrame;
                        break;
                    case Wait.Fixed:
                        ready = phase == Phase.Fixed;
                        break;
                    default:
                        ready = phase == Phase.Update && SafeCondition(c);
                        break;
                }
                if (ready) Advance(c);
            }
        }

        private static bool SafeCondition(Coroutine c)
        {
            try
            {
                return c.condition == null || c.condition();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return true;
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.Where(c => c.owner == owner && c.root == routine).ToList()) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, owner)) Finish(routine);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner) && c.methodName == methodName).ToList()) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (running.Count == 0) return;
            foreach (var c in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(c);
        }
    }

    internal static class Invoker
    {
        private sealed class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static void Reset() => entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            World.Hook();
            if (World.FindMethod(owner.GetType(), method, 0) == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called.");
                return;
            }
            entries.Add(new Entry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method) =>
            entries.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            entries.Any(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));

        internal static void Tick()
        {
            if (entries.Count == 0) return;
            foreach (var e in entries.ToArray())
            {
                if (!entries.Contains(e)) continue;
                if (e.owner == null)
                {
                    entries.Remove(e);
                    continue;
                }
                if (Time.time < e.due) continue;
                if (e.repeat > 0) e.due += e.repeat;
                else entries.Remove(e);
                World.Call(e.owner, World.FindMethod(e.owner.GetType(), e.method, 0));
            }
        }
    }
}
