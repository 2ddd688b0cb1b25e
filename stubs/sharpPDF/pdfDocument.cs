// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: a document of pages
// that is written to a file with PDFsharp.
using System.Collections.Generic;
using PdfSharp.Pdf;

namespace sharpPDF
{
    public class pdfDocument
    {
        private readonly string title;
        private readonly string author;
        private readonly List<pdfPage> pages = new List<pdfPage>();

        /// <summary>
        /// The flag is taken for the callers' sake and changes nothing here.
        /// </summary>
        public pdfDocument(string title, string author, bool flag)
        {
            this.title = title;
            this.author = author;
        }

        public pdfPage addPage(int width, int height)
        {
            var page = new pdfPage(width, height);
            pages.Add(page);
            return page;
        }

        public void createPDF(string path)
        {
            StandInFontResolver.Secure();
            using (var document = new PdfDocument())
            {
                document.Info.Title = title;
                document.Info.Author = author;
                foreach (var page in pages)
                {
                    page.Render(document);
                }
                document.Save(path);
            }
        }
    }
}
