using TMPro;
using UnityEngine;

namespace SytaRen
{
    /// <summary>
    /// A hidden text label the page layout measures words with.
    /// </summary>
    public interface IMeasurer
    {
        TMP_TextMeasured Label { get; }
        bool IsBold { get; set; }
        bool IsItalic { get; set; }
        TMP_FontAsset Font { get; set; }
        GameObject gameObject { get; }

        void SetFont(string fontName);

        T SecureComponent<T>() where T : Component;
    }
}
