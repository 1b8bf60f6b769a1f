/*
 * Names where the game runs; Undefined is 0, so an unset field reads as Undefined.
 */
using UniRx;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.ChooseContext.Controller
{
    public enum GameContextMode
    {
        Undefined = 0,
        OnDevice = 1,
        Classroom = 2,
    }
}
