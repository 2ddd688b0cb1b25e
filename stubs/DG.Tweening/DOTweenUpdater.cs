// Stand-in for DOTween (DG.Tweening), a small working replacement: the hidden behaviour that advances
// the tweens each frame.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenUpdater : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
