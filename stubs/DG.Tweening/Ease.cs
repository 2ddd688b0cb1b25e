// Stand-in for DOTween (DG.Tweening), a small working replacement: the easing curves the project uses.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        OutQuart,
        InCirc,
        InExpo
    }
}
