// Stand-in for DOTween (DG.Tweening), a small working replacement: reads the tweened value.
namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
}
