/*
 * Holds display settings for marking a Transform: colour (red by default), a 10 by 10 area,
 * direction length, and an optional name label from CustomNameGetter at NameOffset.
 */
using UnityEngine;
using System;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class NeighborhoodItemGizmo
    {
        public Transform Transform { get; set; }

        public Func<string> CustomNameGetter { get; set; }

        public Color Color { get; set; } = Color.red;
        
        public Vector3 AreaSize { get; set; } = new Vector3(10.0f, 0.0f, 10.0f);

        public float DirectionLength { get; set; } = 10.0f;

        public bool ShowName { get; set; } = true;

        public Vector3 NameOffset { get; set; } = Vector3.zero;

        public void Draw()
        {
        }
    }
}
