// Stand-in for the Unity engine: coroutines, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int readyFrame;
        internal double wakeTime;
        internal bool endOfFrame;
        internal object waitFor;
        internal bool done;
    }

    /// <summary>A scene load from LoadSceneAsync: progress 0.9 from the next frame; while allowSceneActivation
    /// is false it stays there, otherwise the scene switches at the start of a frame and isDone turns true.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;

        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; } = true;
        public float progress { get; internal set; }
    }

    public static partial class Engine
    {
        private sealed class InvokeTimer
        {
            public MonoBehaviour Target;
            public string Method;
            public double Due;
            public float Repeat;
        }

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (owner.destroyed || !Live(owner.owner))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
            }
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine co)
        {
            co.endOfFrame = false;
            co.waitFor = null;
            co.wakeTime = 0;
            while (true)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    co.stack.Clear();
                    co.stack.Push(top);
                }
                if (co.done)
                    return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0)
                        continue;
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.readyFrame = frameCount + 1;
                if (current is WaitForSeconds wait)
                    co.wakeTime = Time.now + wait.seconds;
                else if (current is WaitForEndOfFrame)
                {
                    co.endOfFrame = true;
                    co.readyFrame = inFrame ? frameCount : frameCount + 1;
                }
                else if (current is Coroutine || current is AsyncOperation)
                    co.waitFor = current;
                return;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed || !Live(co.owner.owner))
                {
                    co.done = true;
                    coroutines.Remove(co);
                    continue;
                }
                if (co.endOfFrame != endOfFrame || frameCount < co.readyFrame || Time.now + 1e-6 < co.wakeTime)
                    continue;
                if (co.waitFor is Coroutine other && !other.done)
                    continue;
                if (co.waitFor is AsyncOperation op && !op.isDone)
                    continue;
                Step(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeTimer { Target = target, Method = method, Due = Time.now + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (var timer in invokes.ToArray())
            {
                if (timer.Due > Time.now + 1e-6 || !invokes.Contains(timer))
                    continue;
                if (timer.Target.destroyed)
                {
                    invokes.Remove(timer);
                    continue;
                }
                if (timer.Repeat > 0f)
                    timer.Due += timer.Repeat;
                else
                    invokes.Remove(timer);
                var m = Method(timer.Target.GetType(), timer.Method, 0);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + timer.Target.GetType().Name + "." + timer.Method + " couldn't be called.");
                else
                    Call(timer.Target, m, null);
            }
        }
    }
}
