using System.Linq;
using DG.Tweening;
using SytaRen.TransferModel.Extensions;
using UnityEngine;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Lookups and fades used by the screens and the factories that make them.
    /// </summary>
    public static class ScreenExtensions
    {
        /// <summary>
        /// The first component on the GameObject that is a T, where T may be a base class or an
        /// interface; null when none is.
        /// </summary>
        public static T GetSubclassComponent<T>(this GameObject gameObject) where T : class
        {
            return gameObject.GetComponents<Component>().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// As GetSubclassComponent, searching the GameObject and then its descendants, inactive
        /// ones included.
        /// </summary>
        public static T GetSubclassComponentInDescendants<T>(this GameObject gameObject) where T : class
        {
            return gameObject.GetComponentsInChildren<Component>(true).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The largest box of the given size's aspect ratio that fits in the rect, centred in it,
        /// as a preserve-aspect image is drawn.
        /// </summary>
        public static Rect GetInnerBox(this Rect rect, Vector2 size)
        {
            float scale = Mathf.Min(rect.width / size.x, rect.height / size.y);
            Vector2 inner = size * scale;
            return new Rect(rect.center - inner / 2f, inner);
        }

        /// <summary>
        /// The distance from the point to the rect; 0 inside it.
        /// </summary>
        public static float Distance(this Rect rect, Vector2 point)
        {
            return rect.ToJsonRect().Distance(point.ToJsonVector());
        }

        /// <summary>
        /// Activates the component's GameObject and fades its CanvasGroup from transparent to
        /// opaque.
        /// </summary>
        public static Tweener DOFadeIn(this Component component, float duration)
        {
            component.gameObject.SetActive(true);
            CanvasGroup group = component.SecureComponent<CanvasGroup>();
            group.alpha = 0f;
            return group.DOFade(1f, duration);
        }

        /// <summary>
        /// Fades the component's CanvasGroup to transparent and then deactivates its GameObject.
        /// </summary>
        public static Tweener DOFadeOut(this Component component, float duration)
        {
            CanvasGroup group = component.SecureComponent<CanvasGroup>();
            return group.DOFade(0f, duration).OnComplete(() => component.gameObject.SetActive(false));
        }
    }
}
