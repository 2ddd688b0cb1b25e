using sharpPDF;
using TMPro;
using UnityEngine;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Extensions on outside libraries: PDF pages in paper sizes, and text measuring with TextMesh
    /// Pro.
    /// </summary>
    public static class LibraryExtensions
    {
        /// <summary>
        /// Paper sizes; A4 is 595 x 842 points.
        /// </summary>
        public enum PaperType
        {
            A4
        }

        /// <summary>
        /// Size of a text as a label measures it.
        /// </summary>
        public class SimpleTextMeasure
        {
            public float Width { get; set; }
            public float Height { get; set; }
        }

        /// <summary>
        /// Adds an upright page of the paper size.
        /// </summary>
        public static pdfPage addPage(this pdfDocument document, PaperType paperType)
        {
            // A4 is the only paper size.
            return document.addPage(595, 842);
        }

        /// <summary>
        /// Size the label would give the string in its font and size, with or without its margins.
        /// </summary>
        public static SimpleTextMeasure MeasureText(this TMP_Text text, string str, bool withMargins)
        {
            Vector2 size = text.GetPreferredValues(str);
            if (withMargins)
            {
                size += new Vector2(text.margin.x + text.margin.z, text.margin.y + text.margin.w);
            }
            return new SimpleTextMeasure { Width = size.x, Height = size.y };
        }
    }
}
