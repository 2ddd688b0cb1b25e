using System.Text.RegularExpressions;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
    /// <summary>
    /// A box of markdown text: each paragraph (text between blank lines) becomes a MarkdownText
    /// in the layout, top to bottom.
    /// </summary>
    public class MarkdownView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform layout = null;
        [SerializeField]
        private Image box = null;

        [Inject]
        public MarkdownTextFactory TextFactory { private get; set; }

        public void SetText(string markdown)
        {
            layout.Clear();
            foreach (string paragraph in Regex.Split(markdown ?? string.Empty, @"\r?\n\s*\r?\n"))
            {
                if (string.IsNullOrWhiteSpace(paragraph))
                {
                    continue;
                }
                MarkdownText text = TextFactory.Create(paragraph.Trim());
                text.transform.SetParent(layout, false);
            }
        }

        public void SetBoxColor(Color color)
        {
            box.color = color;
        }

        /// <summary>
        /// The box the text is laid out in.
        /// </summary>
        public RectTransform GetLayout()
        {
            return layout;
        }
    }
}
