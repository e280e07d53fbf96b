// Stand-in for the Unity engine (UnityEngine.dll): coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal bool done;
        internal object wait;
        internal int readyFrame;
        internal float readyTime;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            this.owner = owner;
            root = routine;
            this.method = method;
            stack.Push(routine);
        }

        internal bool Ready(int phase)
        {
            if (done) return false;
            if (!Object.Alive(owner) || !owner.go.Live)
            {
                done = true;
                return false;
            }
            int want = wait is WaitForEndOfFrame ? 2 : wait is WaitForFixedUpdate ? 1 : 0;
            if (want != phase || Time.frameCount < readyFrame) return false;
            if (wait is WaitForSeconds) return Time.time >= readyTime;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            return true;
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    done = true;
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }
                    continue;
                }
                object cur = e.Current;
                if (cur is IEnumerator)
                {
                    stack.Push((IEnumerator)cur);
                    continue;
                }
                wait = cur;
                readyFrame = Time.frameCount + (cur is WaitForEndOfFrame ? 0 : 1);
                if (cur is WaitForSeconds)
                {
                    readyTime = Time.time + ((WaitForSeconds)cur).seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float prog;
        bool allow = true;

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : prog; }
        }

        public bool allowSceneActivation
        {
            get { return allow; }
            set { allow = value; }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset
        {
            get { return loaded; }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset
        {
            get { return loaded; }
        }
    }
}
