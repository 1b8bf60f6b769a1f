/*
 * Default subview whose AnimateIn and AnimateOut finish at once; subclasses override only the
 * direction they animate.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.MG3000
{
    public class BaseAnimatedSubview : MonoBehaviour
    {
        public virtual UniTask AnimateIn()
        {
            return UniTask.CompletedTask;
        }

        public virtual UniTask AnimateOut()
        {
            return UniTask.CompletedTask;
        }
    }
}
