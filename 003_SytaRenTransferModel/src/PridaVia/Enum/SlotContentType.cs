namespace PridaVia.Enum
{
    /// <summary>
    /// What a page's content slot shows. A linear page's Default slot is its image slot, and a
    /// branching page's choice buttons (Buttons) come with a left picture loaded as TextAndImage,
    /// so those names share a value.
    /// </summary>
    public enum SlotContentType
    {
        Default = 0,
        Image = Default,
        Choice = 1,
        TextAndImage = 2,
        Buttons = TextAndImage,
        ChoiceButtons = TextAndImage
    }
}
