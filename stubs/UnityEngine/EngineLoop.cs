// Stand-in for the Unity engine (plain, headless): the frame loop that Unity's player runs. Nothing runs by itself:
// the host and the tests call Step. A frame runs Start (before a behaviour's first Update), Update, the coroutines,
// the Invoke timers, LateUpdate, then the pending Destroy()s.
// Awake and OnEnable run at AddComponent/SetActive time, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public MethodInfo Method;
            public float Time;
            public int AddedFrame;
        }

        static readonly object s_Lock = new object();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Object> s_PendingDestroys = new List<Object>();
        static bool s_InStep;
        static bool s_QuitSent;

        /// <summary>The number of frames stepped since the start or the last Reset.</summary>
        public static int Frame { get; private set; }

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Runs one frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            s_InStep = true;
            try
            {
                Frame++;
                // Each frame's time step is the deltaTime the caller passes, not the measured
                // frame time that Unity uses.
                Time.Advance(deltaTime);

                // No FixedUpdate pass runs here, unlike Unity, which calls FixedUpdate on a fixed
                // timestep before Update.
                foreach (var mb in Snapshot(s_Behaviours))
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    mb.SendMessageNow("Start");
                }
                foreach (var mb in Snapshot(s_Behaviours))
                    if (mb.m_Started && mb.isActiveAndEnabled) mb.SendMessageNow("Update");

                RunCoroutines();
                RunInvokes();

                foreach (var mb in Snapshot(s_Behaviours))
                    if (mb.m_Started && mb.isActiveAndEnabled) mb.SendMessageNow("LateUpdate");

                RunDestroys();
            }
            finally
            {
                s_InStep = false;
            }
            if (QuitRequested) SendQuit();
        }

        /// <summary>
        /// Drops every object, coroutine, timer and pending destroy, and starts time and frames again (for tests).
        /// Dropped objects are not destroyed: the loop just no longer runs or finds them.
        /// </summary>
        public static void Reset()
        {
            lock (s_Lock)
            {
                s_GameObjects.Clear();
                s_Behaviours.Clear();
                s_Coroutines.Clear();
                s_Invokes.Clear();
                s_PendingDestroys.Clear();
            }
            Frame = 0;
            QuitRequested = false;
            s_QuitSent = false;
            Time.Reset();
            Resources.ClearCache();
        }

        static T[] Snapshot<T>(List<T> list)
        {
            lock (s_Lock) return list.ToArray();
        }

        #region Registry

        internal static IEnumerable<GameObject> GameObjects => Snapshot(s_GameObjects).Where(g => !g.m_Destroyed);

        internal static void Register(GameObject go)
        {
            lock (s_Lock) s_GameObjects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            lock (s_Lock) s_GameObjects.Remove(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            lock (s_Lock) s_Behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            lock (s_Lock) s_Behaviours.Remove(mb);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            lock (s_Lock) s_PendingDestroys.Add(obj);
        }

        static void RunDestroys()
        {
            var due = Snapshot(s_PendingDestroys);
            lock (s_Lock) s_PendingDestroys.Clear();
            foreach (var obj in due) Object.DestroyImmediate(obj);
        }

        internal static void RequestQuit()
        {
            // Quitting only sets the flag and sends OnApplicationQuit once, after the current Step
            // if one is running; unlike Unity's player, which shuts down, frames still run if Step
            // is called again.
            QuitRequested = true;
            if (!s_InStep) SendQuit();
        }

        static void SendQuit()
        {
            if (s_QuitSent) return;
            s_QuitSent = true;
            foreach (var mb in Snapshot(s_Behaviours))
                if (!mb.m_Destroyed) mb.SendMessageNow("OnApplicationQuit");
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            lock (s_Lock) s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>Runs a coroutine on to its next yield and sets what it waits for.</summary>
        static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.m_Done) return;
                if (!c.m_Owner)
                {
                    Finish(c, false);
                    return;
                }
                c.m_Ready = null;
                c.m_NestedChild = null;
                bool moved;
                try
                {
                    moved = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, true);
                    return;
                }
                if (!moved)
                {
                    Finish(c, true);
                    return;
                }
                int frame = Frame;
                switch (c.m_Routine.Current)
                {
                    case WaitForSeconds wait:
                        float until = Time.time + wait.m_Seconds;
                        c.m_Ready = () => Frame > frame && Time.time >= until;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        other.m_Waiters.Add(c);
                        c.m_Ready = () => other.m_Done;
                        return;
                    case AsyncOperation op:
                        c.m_Ready = () => op.isDone;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        c.m_Ready = () => !custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        var child = StartCoroutine(c.m_Owner, nested);
                        if (child.m_Done) continue;
                        c.m_NestedChild = child;
                        child.m_Waiters.Add(c);
                        c.m_Ready = () => child.m_Done;
                        return;
                    default:
                        // null and any other value: the next frame.
                        c.m_Ready = () => Frame > frame;
                        return;
                }
            }
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            c.m_Done = true;
            lock (s_Lock) s_Coroutines.Remove(c);
            if (!resumeWaiters) return;
            foreach (var waiter in c.m_Waiters.ToArray())
                if (!waiter.m_Done && waiter.m_Ready != null && waiter.m_Ready()) Advance(waiter);
            c.m_Waiters.Clear();
        }

        static void RunCoroutines()
        {
            foreach (var c in Snapshot(s_Coroutines))
            {
                if (c.m_Done) continue;
                if (!c.m_Owner)
                {
                    Finish(c, false);
                    continue;
                }
                if (c.m_Ready == null) continue;
                bool ready;
                try
                {
                    ready = c.m_Ready();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, true);
                    continue;
                }
                if (ready) Advance(c);
            }
        }

        internal static void StopCoroutine(Coroutine c)
        {
            for (; c != null && !c.m_Done; c = c.m_NestedChild)
                Finish(c, false);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in Snapshot(s_Coroutines))
                if (c.m_Owner == (object)owner) StopCoroutine(c);
        }

        #endregion

        #region Invoke

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
        {
            var method = MonoBehaviour.FindMethod(owner.GetType(), methodName);
            if (method == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{methodName} couldn't be called.");
                return;
            }
            var entry = new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, AddedFrame = Frame };
            lock (s_Lock) s_Invokes.Add(entry);
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            lock (s_Lock) s_Invokes.RemoveAll(e => e.Owner == (object)owner);
        }

        internal static bool IsInvoking(MonoBehaviour owner)
        {
            lock (s_Lock) return s_Invokes.Any(e => e.Owner == (object)owner);
        }

        static void RunInvokes()
        {
            foreach (var e in Snapshot(s_Invokes))
            {
                bool pending;
                lock (s_Lock) pending = s_Invokes.Contains(e);
                if (!pending) continue;
                if (!e.Owner)
                {
                    lock (s_Lock) s_Invokes.Remove(e);
                    continue;
                }
                if (e.AddedFrame >= Frame || Time.time < e.Time) continue;
                lock (s_Lock) s_Invokes.Remove(e);
                try
                {
                    e.Method.Invoke(e.Owner, null);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException ?? ex);
                }
            }
        }

        #endregion
    }
}
