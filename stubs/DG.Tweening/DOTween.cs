// Stand-in for DOTween (DG.Tweening), a small working replacement: keeps the running tweens and advances
// them once a frame from a hidden updater object on the engine frame loop.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tweener> running = new List<Tweener>();
        private static DOTweenUpdater updater;

        /// <summary>
        /// The settings are accepted for the caller's sake; this replacement has no pooling, safe mode
        /// or log levels. It only makes sure the updater exists.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            SecureUpdater();
        }

        /// <summary>
        /// Tweens any float from the getter's value at the start to endValue.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, () =>
            {
                float start = getter();
                return t => setter(start + (endValue - start) * t);
            });
        }

        internal static void Add(Tweener tween)
        {
            SecureUpdater();
            if (!running.Contains(tween))
            {
                running.Add(tween);
            }
        }

        internal static void Remove(Tweener tween)
        {
            running.Remove(tween);
        }

        /// <summary>
        /// Stops every running tween on the target and returns how many were stopped.
        /// </summary>
        internal static int Kill(Object target, bool complete)
        {
            var onTarget = running.Where(t => t.Target == target).ToArray();
            foreach (var tween in onTarget)
            {
                tween.Kill(complete);
            }
            return onTarget.Length;
        }

        internal static void Update(float deltaTime)
        {
            // A copy, because completing tweens remove themselves and their callbacks may add tweens.
            foreach (var tween in running.ToArray())
            {
                tween.Step(deltaTime);
            }
        }

        /// <summary>
        /// EngineLoop.Reset drops the updater from the loop without destroying it; a new one is made
        /// then, and the tweens of the dropped loop go with the old one.
        /// </summary>
        private static void SecureUpdater()
        {
            if (updater == null || !EngineLoop.GameObjects.Contains(updater.gameObject))
            {
                running.Clear();
                updater = new GameObject("[DOTween]").AddComponent<DOTweenUpdater>();
            }
        }
    }
}
