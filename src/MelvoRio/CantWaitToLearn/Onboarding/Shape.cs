/*
 * Serializable value pairing a shape type with a size, both set by the constructor.
 */
using System;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    [Serializable]
    public struct Shape
    {
        public ShapeType Type { get; set; }
        public ShapeSize Size { get; set; }

        public Shape(ShapeType type, ShapeSize size)
        {
            Type = type;
            Size = size;
        }
    }
}
