/*
 * Names the kind of content an item carries, with None as the default 0.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch
{
    public enum SimpleSoundMatchContentType
    {
        None,
        Audio,
        Image,
        Text
    }
}
