// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: the font names used.
namespace sharpPDF.Enumerators
{
    public enum predefinedFont
    {
        csHelvetica
    }
}
