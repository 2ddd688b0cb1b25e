// Stand-in for DOTween (DG.Tweening), a small working replacement: the callback a tween raises.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
