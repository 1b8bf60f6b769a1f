// Stand-in for UIParticle (Coffee.UIExtensions): a particle system rendered in UI; headless, it keeps its scale and draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIParticle : MaskableGraphic
    {
        [SerializeField] private float m_Scale = 1f;

        public float scale
        {
            get => m_Scale;
            set => m_Scale = value;
        }
    }
}
