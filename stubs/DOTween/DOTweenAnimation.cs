// Stand-in for DOTween Pro (DG.Tweening): the inspector-configured tween component, held by reference only.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
    }
}
