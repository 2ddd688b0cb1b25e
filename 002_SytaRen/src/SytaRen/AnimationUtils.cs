/*
 * Provides DOTween helpers for UI motion: endless spinning rotations, including a ready-made
 * spinning icon, and vertical scrolling of a scroll view's content so that a given range or
 * element comes into view. The scroll position is the content RectTransform's anchoredPosition.y.
 * ScrollToElement converts on-screen rects into content offsets and passes them to
 * ScrollToVerticalArea. That method decides whether and where to move, then either tweens the
 * position or sets it at once.
 */
using DG.Tweening;
using SytaRen.Extensions;
using SytaRen.Table;
using UnityEngine;
using UnityEngine.UI;
using Resources = UnityEngine.Resources;

namespace SytaRen
{
    public static class AnimationUtils
    {
        public static Tweener BasicRotateAnimation(RectTransform toRotate)
            => StartRotateAnimation(toRotate, 0.5f, Ease.Linear);

        public static Tweener StartRotateAnimation(RectTransform toRotate, float timePerRotation,
            Ease ease = Ease.InCubic)
        {
            // LocalAxisAdd adds -360 degrees about z to the current rotation, so each run is one
            // full clockwise turn that ends where it began.
            var result = toRotate.DORotate(new Vector3(0.0f, 0.0f, -360.0f), timePerRotation, RotateMode.LocalAxisAdd)
                .SetEase(ease);
            // Restarting the tween on completion repeats the turn forever with no visible jump,
            // because a full turn returns to the start angle.
            result.OnComplete(() => result.Restart(true));
            return result;
        }

        public static Image CreateAnimatedLoadingIcon()
        {
            var result = new GameObject().SecureComponent<Image>();
            result.sprite = Resources.Load<Sprite>("Sprites/TEMP_start_over");
            result.color = DRASATORConstants.COLOR_GRAY_BGLOADING;
            result.preserveAspect = true;
            result.SecureComponent<LayoutElement>().preferredHeight = 18;
            result.SecureComponent<TableLayoutElement>().ignoreSizePreferences = true;
            result.SecureComponent<TableLayoutElement>().verticalAlignment = TableLayoutElement.VerticalAlignment.Center;
            result.SecureComponent<TableLayoutElement>().horizontalAlignment =
                TableLayoutElement.HorizontalAlignment.Center;
            result.rectTransform.sizeDelta = new Vector2(18, 18);
            // A linear ease keeps the spin speed constant at one turn every 0.5 seconds.
            StartRotateAnimation(result.rectTransform, 0.5f, Ease.Linear);
            return result;
        }

        /// <summary>
        /// yMin and yMax are offsets into the content, and the parent's height is the visible
        /// window. Example: the position is 100, the window is 300, and the area is 350..450. The
        /// first test fails. 100 + 300 = 400 is less than 450, so the content scrolls to 100 + (450
        /// - 100 - 300) = 150, showing 150..450.
        /// </summary>
        public static void ScrollToVerticalArea(RectTransform target, float yMin, float yMax,
            float animateTime)
        {
            var currentPosition = GetScrollPosition(target);
            var transformSize = target.transform.parent.GetComponent<RectTransform>().Size().y;
            // If the area starts above the window or is taller than it, its top is aligned with
            // the window top. Otherwise only an overflowing bottom causes a scroll.
            if (currentPosition > yMin || yMax - yMin > transformSize)
                AnimateScrollToPosition(target, yMin, animateTime);
            else if (currentPosition + transformSize < yMax)
                AnimateScrollToPosition(target, currentPosition + (yMax - currentPosition - transformSize), animateTime);
            //else its already displayed
        }

        public static void ScrollToElement(GameObject go, float animateTime)
        {
            var scrollRect = GetAncestorInScroll(go);
            var scrollRT = scrollRect.GetGUIPosition(true);
            var goGUI = go.GetGUIPosition(true);
            // The rect difference is a screen distance. Dividing by the element's lossy y-scale
            // turns it into unscaled content units.
            var pixToYMin = GetScrollDistanceToElement(scrollRT, goGUI) / go.transform.lossyScale.y;
            var pixToYMax = pixToYMin + goGUI.height / go.transform.lossyScale.y;
            ScrollToVerticalArea(scrollRect.GetComponent<RectTransform>(), pixToYMin, pixToYMax, animateTime);
        }
        
        private static float GetScrollDistanceToElement(Rect tableRect, Rect goRect)
            => (tableRect.yMax - goRect.yMax);

        private static Tweener AnimateScrollToPosition(RectTransform rt, float pix, float time)
        {
            // A non-positive time jumps straight to the target and returns null, so callers must
            // not assume a tween exists.
            if (time > 0)
            {
                return DOTween.To(() => GetScrollPosition(rt), f => SetScrollPosition(rt, f), pix, time)
                    .SetEase(Ease.InOutCubic);
            }
            else
            {
                SetScrollPosition(rt, pix);
                return null;
            }
        }

        public static void SetScrollPosition(RectTransform rt, float pix)
        {
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, pix);
        }

        public static float GetScrollPosition(RectTransform rt)
        {
            return rt.anchoredPosition.y;
        }

        private static GameObject GetAncestorInScroll(GameObject go)
        {
            // Returns the ScrollRect's content object rather than the ScrollRect itself, or null
            // when no ScrollRect is an ancestor.
            return go.transform.GetComponentInParent<ScrollRect>()?.content.gameObject;
        }
    }
}
