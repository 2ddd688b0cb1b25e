// Stand-in for the sharpPDF library, a small working replacement on top of PDFsharp: the named colours used.
namespace sharpPDF.Enumerators
{
    public enum predefinedColor
    {
        csBlack,
        csWhite,
        csRed,
        csGreen,
        csBlue,
        csYellow,
        csCyan,
        csTransparent
    }
}
