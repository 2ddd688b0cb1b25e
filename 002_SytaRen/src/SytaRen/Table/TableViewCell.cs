/*
 * Renders one TableCellContents in a cell prefab by showing either its label or its image, never
 * both. Clicks on a child Button are forwarded through OnClick. Any tween started for earlier
 * contents is killed before new contents are applied, so reused cells do not keep running old
 * animations.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SytaRen.Table
{
    public class TableViewCell : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text label;
        [SerializeField]
        protected Image image;
        protected Button button;
        
        internal UnityEvent OnClick = new UnityEvent();
        private Tweener animationTween;

        protected virtual void Awake()
        {
            // Searches inactive children too, so a button that starts hidden is still wired.
            button = GetComponentInChildren<Button>(true);
            if (button)
            {
                OnClick = new UnityEvent();
                button.onClick.AddListener(Button_OnClick);
            }
        }

        internal virtual void SetContents(TableCellContents contents)
        {
            // Killing the tween first stops an earlier animation from moving the image after its
            // contents change or the cell switches to text.
            if (animationTween != null)
            {
                animationTween.Kill();
                animationTween = null;
            }

            // Unity's bool conversion makes this false for a null or destroyed sprite, which
            // selects the text branch.
            if (contents.Image)
            {
                image.sprite = contents.Image;
                image.color = contents.Color;
                if (contents.ImageSize == Vector2.zero)
                {
                    image.SetNativeSize();
                }
                else
                {
                    (image.transform as RectTransform).sizeDelta = contents.ImageSize;
                }

                if (contents.ImageAnimation != null)
                {
                    animationTween = contents.ImageAnimation(image.rectTransform);
                }
                
                label.gameObject.SetActive(false);
                image.gameObject.SetActive(true);
            }
            else
            {
                label.text = contents.Text;
                label.color = contents.Color;
                label.fontStyle = contents.FontStyle;
                label.horizontalAlignment = contents.HorizontalAlignment;
                label.gameObject.SetActive(true);
                image.gameObject.SetActive(false);
            }
        }

        protected virtual void Button_OnClick()
        {
            OnClick?.Invoke();
        }
    }
}
