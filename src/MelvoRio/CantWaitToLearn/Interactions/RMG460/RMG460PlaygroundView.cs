/*
 * Shows one traceable letter in a standalone scene. The letter is picked in the inspector by
 * letterId. Start places a copy of the matching prefab at this object's origin and then hides the
 * injected global fade loader. GetLetters lists each prefab's Character in collection order as
 * dropdown entries.
 */
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.App;
using MelvoRio.CantWaitToLearn.Colors;
using Syvovo.ScreenTransition;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG460
{
    public class RMG460PlaygroundView : MonoBehaviour
    {
        [SerializeField] private char letterId;
        [SerializeField] private TraceableLettersCollection traceableLettersCollection;
        
        [Inject(Id = LoaderInstances.GlobalLoader)]
        private readonly FadeLoaderView globalLoaderView;
        
        private TraceableLetter traceableLetter;
        
        protected ValueDropdownList<char> GetLetters()
        {
            ValueDropdownList<char> dropdownList = new ValueDropdownList<char>();
            foreach (char letter in traceableLettersCollection.TraceableLetters.Select(letterData => letterData.Character))
            {
                dropdownList.Add(letter);
            }
            return dropdownList;
        }
        
        
        async UniTaskVoid Start()
        {
            await Init();
            await globalLoaderView.HideAsync();
        }

        public UniTask Init()
        {
            // The match is exact, so case matters; Find gives null when no prefab has this
            // character.
            TraceableLetter letterToCreate = traceableLettersCollection.TraceableLetters.Find(letterData => letterData.Character == letterId);
        var letterInstance = Instantiate(letterToCreate, transform);
        letterInstance.GetComponent<TraceableLetter>().transform.localPosition = Vector3.zero;
            return UniTask.CompletedTask;
        }
    }
}
