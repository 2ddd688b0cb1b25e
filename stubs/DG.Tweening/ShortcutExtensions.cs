// Stand-in for DOTween (DG.Tweening), a small working replacement: the tween shortcuts on engine objects
// that the project calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// The tween shortcuts build a Tweener whose begin function reads the target's current value
    /// when the tween first runs and returns a setter that applies the eased progress from that
    /// start, adding it for DORotate; DOKill passes to DOTween.Kill.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            // LocalAxisAdd: the end value is added on top of the rotation the target has at the start.
            return new Tweener(target, duration, () =>
            {
                Quaternion start = target.localRotation;
                return t => target.localRotation = start * Quaternion.Euler(endValue * t);
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = start + (endValue - start) * t;
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return t => target.anchoredPosition = start + (endValue - start) * t;
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.alpha;
                return t => target.alpha = start + (endValue - start) * t;
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.color.a;
                return t =>
                {
                    Color c = target.color;
                    target.color = new Color(c.r, c.g, c.b, start + (endValue - start) * t);
                };
            });
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color s = target.color;
                return t => target.color = new Color(
                    s.r + (endValue.r - s.r) * t,
                    s.g + (endValue.g - s.g) * t,
                    s.b + (endValue.b - s.b) * t,
                    s.a + (endValue.a - s.a) * t);
            });
        }
    }
}
