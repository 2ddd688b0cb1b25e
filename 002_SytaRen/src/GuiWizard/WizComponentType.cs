namespace GuiWizard
{
    /// <summary>
    /// The kinds of component a wizard tab can hold; WizardComponentFactory makes one of each.
    /// </summary>
    public enum WizComponentType
    {
        Header,
        Hint,
        Button,
        Input,
        Dropdown,
        Spinner,
        Search,
        SimpleSelector,
        BookSelector,
        BookInfo,
        HelpModesSelector
    }
}
