/*
 * Serializable settings for a sprite animation: frame size, the sprite frames, a count of empty
 * frames and a frame rate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Cysharp.Threading.Tasks;
using TMPro;
using Polyglot;

[System.Serializable]
public class AnimationData
{
    public Vector2 frameSize;
    public List<Sprite> images;
    public int emptyFrames;
    public int framesPerSecond;
}
