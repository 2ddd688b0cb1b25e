using SytaRen.TransferModel.Meta;

namespace SytaRen.Screen
{
    /// <summary>
    /// Short messages shown over the screens.
    /// </summary>
    public interface IToast
    {
        void Show(string message, bool sticky = false);

        void ShowError(RequestError.ErrorType err);
    }
}
