/*
 * Checks that WordCardExporter splits words into PDF pages by exporting three cards to a temporary
 * file, reopening it with PdfSharp and walking each page's parsed content stream. Read flattens
 * that content into the strings drawn and the operator names used, and the test compares both
 * lists page by page. The test resets the engine loop first and sits in the EngineLoop collection,
 * so it never runs alongside other tests that share that loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using SytaRen.Reports;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.UI
{
    [Collection("EngineLoop")]
    public class WordCardExporterTests
    {
        /// <summary>
        /// The texts and operators of a page's content, in order.
        /// </summary>
        private static void Read(CObject content, List<string> texts, List<string> operators)
        {
            if (content is CString text)
            {
                texts.Add(text.Value);
            }
            else if (content is CSequence sequence)
            {
                foreach (var item in sequence)
                {
                    Read(item, texts, operators);
                }
            }
            else if (content is COperator op)
            {
                operators.Add(op.Name);
                foreach (var operand in op.Operands)
                {
                    Read(operand, texts, operators);
                }
            }
        }

        [Fact]
        public void WordsArePrintedOnBorderedCardsPageByPage()
        {
            EngineLoop.Reset();
            // A Guid in the file name gives each run its own file, and the finally block removes
            // it even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "wordcards-" + Guid.NewGuid() + ".pdf");
            try
            {
                var words = new[] { "hund", "kat", "æble" }.Select(w => new WordCard { Word = w }).ToArray();
                // One card a row and two rows a page: three words need two pages.
                new WordCardExporter().ExportToPDF(words, "Fokusord", path, 1, 2);

                using (PdfDocument pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(2, pdf.PageCount);
                    var pages = pdf.Pages.Cast<PdfPage>().Select(page =>
                    {
                        var texts = new List<string>();
                        var operators = new List<string>();
                        Read(ContentReader.ReadContent(page), texts, operators);
                        return (texts, operators);
                    }).ToList();

                    Assert.Equal(new[] { "hund", "kat" }, pages[0].texts);
                    Assert.Equal(new[] { "æble" }, pages[1].texts);
                    // Four border lines and one logo picture a card.
                    Assert.Equal(8, pages[0].operators.Count(o => o == "l"));
                    Assert.Equal(4, pages[1].operators.Count(o => o == "l"));
                    Assert.Equal(1, pages[1].operators.Count(o => o == "Do"));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
