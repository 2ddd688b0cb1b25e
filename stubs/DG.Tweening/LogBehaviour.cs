// Stand-in for DOTween (DG.Tweening), a small working replacement: log levels taken by DOTween.Init.
namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }
}
