// Stand-in for DOTween (DG.Tweening), a small working replacement: the rotate mode the project uses.
namespace DG.Tweening
{
    public enum RotateMode
    {
        /// <summary>Adds the end value to the current local rotation, turning about the local axes.</summary>
        LocalAxisAdd
    }
}
