// Stand-in for the Unity engine (plain, headless): a scripted behaviour. Its message methods (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) are found by name, private ones too, and
// called by the GameObject and the EngineLoop; coroutines and Invoke timers are run by the EngineLoop.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_OnEnableCalled;
        [NonSerialized] internal bool m_Started;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            return s_Messages.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            });
        }

        /// <summary>Calls a message method if the behaviour has one; an exception is logged, as Unity does.</summary>
        internal void SendMessageNow(string method)
        {
            var m = FindMethod(GetType(), method);
            if (m == null) return;
            try
            {
                var result = m.Invoke(this, null);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                SendMessageNow("Awake");
                if (m_Destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                SendMessageNow("OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                SendMessageNow("OnDisable");
            }
            EngineLoop.StopCoroutines(this);
        }

        internal override void OnEnabledChanged()
        {
            if (m_Destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
            if (enabled) Activate();
            else if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                SendMessageNow("OnDisable");
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                SendMessageNow("OnDisable");
            }
            if (m_Awoken) SendMessageNow("OnDestroy");
            EngineLoop.StopCoroutines(this);
            EngineLoop.CancelInvokes(this);
            EngineLoop.Unregister(this);
            base.DestroyNow();
            m_Destroyed = true;
        }

        #region Coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) EngineLoop.StopCoroutine(routine);
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        #endregion

        #region Invoke

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this);

        public bool IsInvoking() => EngineLoop.IsInvoking(this);

        #endregion
    }
}
