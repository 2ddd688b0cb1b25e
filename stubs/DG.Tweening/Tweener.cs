// Stand-in for DOTween (DG.Tweening), a small working replacement: one running tween. It takes its start
// value on its first frame, advances with the engine frame loop (see DOTween), and removes itself when done.
using System;

namespace DG.Tweening
{
    public class Tweener
    {
        private readonly UnityEngine.Object target;
        private readonly Func<Action<float>> begin;
        private readonly float duration;
        private Action<float> apply;
        private float elapsed;
        private bool killed;
        private Ease ease = Ease.OutQuad;
        private TweenCallback onComplete;

        /// <summary>
        /// begin is called once, on the first frame, to read the start value; it returns the step that
        /// sets the value for an eased progress between 0 and 1. A tween with a target stops when the
        /// target is destroyed.
        /// </summary>
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            DOTween.Add(this);
        }

        internal UnityEngine.Object Target => target;

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// Tweens play as soon as they are made, so this only returns the tween.
        /// </summary>
        public Tweener Play()
        {
            return this;
        }

        /// <summary>
        /// Stops the tween. With complete, it first jumps to the end value and raises OnComplete.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            killed = true;
            DOTween.Remove(this);
            if (complete && !TargetLost())
            {
                Apply(1f);
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Puts the value back to where the tween started and plays it again from the beginning.
        /// </summary>
        public void Restart(bool includeDelay = true)
        {
            elapsed = 0f;
            killed = false;
            if (apply != null && !TargetLost())
            {
                Apply(0f);
            }
            DOTween.Add(this);
        }

        internal void Step(float deltaTime)
        {
            if (killed)
            {
                return;
            }
            if (TargetLost())
            {
                Kill();
                return;
            }

            elapsed += deltaTime;
            if (elapsed >= duration)
            {
                Apply(1f);
                killed = true;
                DOTween.Remove(this);
                onComplete?.Invoke();
            }
            else
            {
                Apply(elapsed / duration);
            }
        }

        private bool TargetLost()
        {
            // The engine's equality says null once the object is destroyed.
            return !ReferenceEquals(target, null) && target == null;
        }

        private void Apply(float progress)
        {
            if (apply == null)
            {
                apply = begin();
            }
            apply(Evaluate(ease, progress));
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - (float)Math.Pow(1f - t, 3);
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                case Ease.OutQuart:
                    return 1f - (float)Math.Pow(1f - t, 4);
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.InExpo:
                    return t <= 0f ? 0f : (float)Math.Pow(2, 10f * t - 10f);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }
}
