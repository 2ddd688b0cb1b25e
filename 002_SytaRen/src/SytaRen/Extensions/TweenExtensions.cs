using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Tweens for UI pieces that DOTween has no shortcut for.
    /// </summary>
    public static class TweenExtensions
    {
        /// <summary>
        /// Fades the colour's alpha, for images and texts alike.
        /// </summary>
        public static Tweener DOColorAlpha(this Graphic graphic, float alpha, float duration, Ease ease = Ease.OutQuad)
        {
            return graphic.DOFade(alpha, duration).SetEase(ease);
        }

        public static Tweener DOShadowPos(this Shadow shadow, Vector2 distance, float duration)
        {
            Vector2 start = shadow.effectDistance;
            return DOTween.To(() => 0f, t => shadow.effectDistance = start + (distance - start) * t, 1f, duration);
        }

        /// <summary>
        /// Starts the image transparent and fades it in.
        /// </summary>
        public static Tweener DOFadeImageIn(this Image image, float duration, Ease ease = Ease.OutQuad)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
            return image.DOFade(1f, duration).SetEase(ease);
        }

        public static Tweener DOFadeImageOut(this Image image, float duration, Ease ease = Ease.OutQuad)
        {
            return image.DOFade(0f, duration).SetEase(ease);
        }
    }
}
