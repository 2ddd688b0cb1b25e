// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: a colour for lines
// and text, made from a named colour.
using PdfSharp.Drawing;
using sharpPDF.Enumerators;

namespace sharpPDF
{
    public class pdfColor
    {
        internal predefinedColor Color { get; }

        public pdfColor(predefinedColor color)
        {
            Color = color;
        }

        /// <summary>
        /// Transparent answers null: nothing is drawn in it.
        /// </summary>
        internal static XColor? ToXColor(predefinedColor color)
        {
            switch (color)
            {
                case predefinedColor.csWhite: return XColor.FromArgb(255, 255, 255);
                case predefinedColor.csRed: return XColor.FromArgb(255, 0, 0);
                case predefinedColor.csGreen: return XColor.FromArgb(0, 255, 0);
                case predefinedColor.csBlue: return XColor.FromArgb(0, 0, 255);
                case predefinedColor.csYellow: return XColor.FromArgb(255, 255, 0);
                case predefinedColor.csCyan: return XColor.FromArgb(0, 255, 255);
                case predefinedColor.csTransparent: return null;
                default: return XColor.FromArgb(0, 0, 0);
            }
        }
    }
}
