using SytaRen.TransferModel.EventValues;

namespace SytaRen.Books
{
    /// <summary>
    /// Answers which option was picked at each choice point of a branching book, and records new
    /// picks when the reader may make them.
    /// </summary>
    public interface IChoiceResolver
    {
        bool IsInteractable { get; }

        void SetInitialChoices(MakeChoiceEventValue[] initialChoices);

        InkBookChoiceSelect GetChoices(string id);

        void MakeChoice(string id, string index);
    }
}
