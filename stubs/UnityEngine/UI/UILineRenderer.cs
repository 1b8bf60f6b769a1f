// Stand-in for UI Extensions' line renderer (UnityEngine.UI.Extensions.UILineRenderer): keeps the line's points, draws nothing.
using System;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] m_points = Array.Empty<Vector2>();

        public Vector2[] Points
        {
            get => m_points;
            set => m_points = value ?? Array.Empty<Vector2>();
        }
    }
}
