// Stand-in for DOTween (DG.Tweening), a small working replacement: writes the tweened value.
namespace DG.Tweening
{
    public delegate void DOSetter<in T>(T value);
}
