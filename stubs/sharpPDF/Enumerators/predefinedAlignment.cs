// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: paragraph alignments.
namespace sharpPDF.Enumerators
{
    public enum predefinedAlignment
    {
        csLeft,
        csCenter
    }
}
