/*
 * An asset holding an identifier and a list of Shape entries.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Onboarding;

public class ShapesMap : ScriptableObject
{
    public string ShapeMapId;
    public List<Shape> Shapes;
}
