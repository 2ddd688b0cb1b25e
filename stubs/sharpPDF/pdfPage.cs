// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: one page. Sizes and
// positions are PDF points with the origin at the bottom left and y growing upward. The elements are kept
// in order (so the last ones can be undone) and drawn with PDFsharp when the document is written.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using sharpPDF.Enumerators;

namespace sharpPDF
{
    public class pdfPage
    {
        public int width;
        public int height;

        private readonly List<Action<XGraphics>> elements = new List<Action<XGraphics>>();

        internal pdfPage(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int[] addParagraph(string text, int x, int y, predefinedFont font, int fontSize, int width)
        {
            return addParagraph(text, x, y, font, fontSize, width, 0, predefinedAlignment.csLeft, new pdfColor(predefinedColor.csBlack));
        }

        public int[] addParagraph(string text, int x, int y, predefinedFont font, int fontSize, int width, int height, predefinedAlignment alignment, predefinedColor color)
        {
            return addParagraph(text, x, y, font, fontSize, width, height, alignment, new pdfColor(color));
        }

        /// <summary>
        /// Writes text wrapped at word breaks into lines no wider than width. y is the baseline of the
        /// first line; further lines go down. A height above 0 is the room the paragraph has: text that
        /// needs more, or a word wider than width, throws ArgumentOutOfRangeException and places nothing.
        /// Answers { widest line, height used }.
        /// </summary>
        public int[] addParagraph(string text, int x, int y, predefinedFont font, int fontSize, int width, int height, predefinedAlignment alignment, pdfColor color)
        {
            StandInFontResolver.Secure();
            var xFont = new XFont(FontName(font), fontSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            var lines = new List<Tuple<string, double>>();
            double lineHeight = xFont.GetHeight();
            double widest = 0;
            using (var measure = XGraphics.CreateMeasureContext(new XSize(this.width, this.height), XGraphicsUnit.Point, XPageDirection.Downwards))
            {
                string line = null;
                foreach (var word in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string candidate = line == null ? word : line + " " + word;
                    if (line != null && measure.MeasureString(candidate, xFont).Width > width)
                    {
                        lines.Add(Tuple.Create(line, measure.MeasureString(line, xFont).Width));
                        candidate = word;
                    }
                    if (height > 0 && measure.MeasureString(word, xFont).Width > width)
                    {
                        throw new ArgumentOutOfRangeException(nameof(text), "A word is wider than the paragraph.");
                    }
                    line = candidate;
                }
                if (line != null)
                {
                    lines.Add(Tuple.Create(line, measure.MeasureString(line, xFont).Width));
                }
            }
            double used = lines.Count * lineHeight;
            if (height > 0 && used > height)
            {
                throw new ArgumentOutOfRangeException(nameof(text), "The paragraph does not fit its height.");
            }
            foreach (var l in lines)
            {
                widest = Math.Max(widest, l.Item2);
            }

            XColor? xColor = pdfColor.ToXColor(color.Color);
            elements.Add(g =>
            {
                if (xColor == null)
                {
                    return;
                }
                var brush = new XSolidBrush(xColor.Value);
                double baseline = this.height - y;
                foreach (var l in lines)
                {
                    double left = alignment == predefinedAlignment.csCenter ? x + (width - l.Item2) / 2 : x;
                    g.DrawString(l.Item1, xFont, brush, new XPoint(left, baseline), XStringFormats.BaseLineLeft);
                    baseline += lineHeight;
                }
            });
            return new[] { (int)Math.Ceiling(widest), (int)Math.Ceiling(used) };
        }

        public void drawLine(int x1, int y1, int x2, int y2, pdfColor color, int lineWidth)
        {
            XColor? xColor = pdfColor.ToXColor(color.Color);
            elements.Add(g =>
            {
                if (xColor != null)
                {
                    g.DrawLine(new XPen(xColor.Value, lineWidth), x1, height - y1, x2, height - y2);
                }
            });
        }

        /// <summary>
        /// A circle around (x, y); a transparent stroke or fill is left out.
        /// </summary>
        public void drawCircle(int x, int y, int radius, predefinedColor strokeColor, predefinedColor fillColor)
        {
            XColor? stroke = pdfColor.ToXColor(strokeColor);
            XColor? fill = pdfColor.ToXColor(fillColor);
            elements.Add(g =>
            {
                var rect = new XRect(x - radius, height - y - radius, 2 * radius, 2 * radius);
                if (fill != null)
                {
                    g.DrawEllipse(new XSolidBrush(fill.Value), rect);
                }
                if (stroke != null)
                {
                    g.DrawEllipse(new XPen(stroke.Value), rect);
                }
            });
        }

        /// <summary>
        /// Places JPEG bytes of pixelWidth x pixelHeight pixels stretched to width x height, with
        /// (x, y) as the bottom left corner.
        /// </summary>
        public void addImage(byte[] jpegBytes, int x, int y, int pixelWidth, int pixelHeight, int width, int height)
        {
            elements.Add(g =>
            {
                using (var image = XImage.FromStream(new MemoryStream(jpegBytes)))
                {
                    g.DrawImage(image, x, this.height - y - height, width, height);
                }
            });
        }

        /// <summary>
        /// Removes the given number of elements last placed on this page.
        /// </summary>
        public void UndoLastElements(int count)
        {
            int remove = Math.Min(count, elements.Count);
            elements.RemoveRange(elements.Count - remove, remove);
        }

        internal void Render(PdfDocument document)
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            using (var g = XGraphics.FromPdfPage(page))
            {
                foreach (var element in elements)
                {
                    element(g);
                }
            }
        }

        private static string FontName(predefinedFont font)
        {
            return "Helvetica";
        }
    }
}
