// Stand-in for the Unity engine (UnityEngine.dll): MonoBehaviour (messages, coroutines, Invoke).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled, startQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Begin(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Host.FindMethod(GetType(), methodName);
            IEnumerator e = m == null ? null : Host.Invoke(m, this, m.GetParameters().Length == 1 ? new object[] { value } : null) as IEnumerator;
            if (e == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Begin(e, methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if ((object)go == null || !go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Host.coroutines)
            {
                if (c.owner == this && c.root == routine) c.done = true;
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Host.coroutines)
            {
                if (c.owner == this && c.method == methodName) c.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.coroutines)
            {
                if (c.owner == this) c.done = true;
            }
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.Invocation { target = this, method = methodName, at = Time.time + time });
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
