namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// Kinds of report elements. The component definitions and the PDF export name some kinds
    /// differently; those names share a value: a header is a heading, a title a subheading, a
    /// sized text a bubble input (both take a font size, or a font size and colour) and a circle
    /// a rectangle shape (both take a hex colour).
    /// </summary>
    public enum ReportElementType
    {
        Text = 0,
        Header = 1,
        Heading = Header,
        Image = 2,
        Circle = 3,
        RectangleShape = Circle,
        TextSized = 4,
        BubbleInput = TextSized,
        Title = 5,
        Subheading = Title,
        Graph = 6,
        Legend = 7
    }
}
