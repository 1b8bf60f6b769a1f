/*
 * Button handlers for the choose-context screen. Each plays a click and starts the matching
 * controller flow without awaiting it.
 */
using UnityEngine;

using Zenject;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.Audio;

namespace MelvoRio.CantWaitToLearn.ChooseContext
{
    public class ChooseContextView : MonoBehaviour
    {
        [Inject] ChooseContextController chooseContextController;
        [Inject] protected AudioController audioController;
        
        public void SchoolButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);
            chooseContextController.StartSchoolFlow().Forget();
        }

        public void NonSchoolButtonPressed()
        {
            audioController.PlayOneShot(AudioIds.Click);
            chooseContextController.StartNormalFlow().Forget();
        }
    }
}
