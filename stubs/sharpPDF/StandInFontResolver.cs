// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: PDFsharp needs font
// files, which Linux does not offer it, so every font name is answered with the Segoe WP face shipped in
// the PDFsharp package (PdfSharp.WPFonts). Helvetica is written in that face.
using PdfSharp.Fonts;
using PdfSharp.WPFonts;

namespace sharpPDF
{
    internal class StandInFontResolver : IFontResolver
    {
        private const string REGULAR = "SegoeWP";
        private const string BOLD = "SegoeWPBold";

        internal static void Secure()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new StandInFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? BOLD : REGULAR);
        }

        public byte[] GetFont(string faceName)
        {
            return faceName == BOLD ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
        }
    }
}
