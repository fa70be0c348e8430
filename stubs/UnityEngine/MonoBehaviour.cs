// Stand-in for the Unity engine: MonoBehaviour with coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Player.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // A name that matches no method leaves method null here, so the next line throws a
            // NullReferenceException; Unity instead logs that the coroutine couldn't be started.
            var method = GetType().GetMethod(methodName, Player.Flags);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            Player.StopCoroutines(this, c => c == routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Player.StopCoroutines(this, c => c.m_root == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Player.StopCoroutines(this, c => c.m_methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Player.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            Player.Invoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Player.Invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Player.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Player.CancelInvoke(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Player.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
