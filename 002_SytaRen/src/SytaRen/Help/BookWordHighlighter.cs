using SytaRen.TransferModel.Basic;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Help
{
    /// <summary>
    /// Puts a coloured background behind a word. The background is a sibling of the word, drawn
    /// first, and becomes the word's HighLight, which the page places over the word's visible
    /// letters.
    /// </summary>
    public class BookWordHighlighter : ScriptableObject, IBookWordHighlighter
    {
        [SerializeField]
        private Sprite background = null;

        public void SetBackgroundColor(Word word, Color color, JsonRect rect)
        {
            if (word.HighLight == null)
            {
                var image = new GameObject("HighLight").AddComponent<Image>();
                image.transform.SetParent(word.transform.parent, false);
                image.transform.SetAsFirstSibling();
                image.sprite = background;
                image.raycastTarget = false;
                word.HighLight = image.rectTransform;
            }

            word.HighLight.GetComponent<Image>().color = color;
        }
    }
}
