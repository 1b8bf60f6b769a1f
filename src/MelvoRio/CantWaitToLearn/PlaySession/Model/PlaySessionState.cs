/*
 * Names the state of a play session; UNKNOWN is 0, the default.
 */
using System;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.PlaySession.Model
{
    [Serializable]
    public enum PlaySessionState
    {
        UNKNOWN,
        PLAYING,
        SUSPENDED,
        ENDED
    }
}
