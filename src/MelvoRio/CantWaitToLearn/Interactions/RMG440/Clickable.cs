/*
 * A configurable tappable picture with its own sound. InitWithData sizes and places it, loads its
 * sprite, and resolves its audio clip. Each button click plays that clip and then emits on
 * ButtonRx, which the view forwards to the controller.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Helper;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG440
{
    public class Clickable : MonoBehaviour
    {
        public Subject<bool> ButtonRx = new Subject<bool>();
		
        [Inject] private InteractionItemProvider imageHelper;
        [Inject] private InteractionAudioHelper audioHelper;

        [SerializeField] private Image image;
        [SerializeField] private Button button;
        [SerializeField] private AudioSource audioSource;

        #region UNITY_CALLS
        private void Start()
        {
            button.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    PlayAudio();
                    ButtonRx.OnNext(true);
                });
        }
        #endregion
		
        /// <summary>
        /// A sprite lookup that returns null keeps whatever sprite the Image already has.
        /// </summary>
        public async UniTask InitWithData(ClickableData data)
        {
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(data.SizeWidth, data.SizeHeight);
            rectTransform.anchoredPosition = new Vector2(data.X, data.Y);
			
            var loadedSprite = await imageHelper.GetItemSprite(data.ImageId);
            if (loadedSprite != null)
            {
                image.sprite = loadedSprite;
            }
			
            // Wraps the audio id in a WordEntry with an .ogg reference so the playable-entry audio
            // lookup can resolve it. The first clip returned is used, or none if the result is
            // empty.
            var entry = new WordEntry
            {
                AudioReference = new AudioReference()
                {
                    hash = data.AudioId,
                    ext = ".ogg"
                }
            };
            
            audioSource.clip = (await audioHelper.GetAudioClipsForPlayableEntry(entry))
                .FirstOrDefault();
        }
        
        /// <summary>
        /// Returns without playing when there is no source or clip, or when the clip is already
        /// playing. This means repeated taps do not restart it, and a tap before InitWithData has
        /// set the clip stays silent but still emits.
        /// </summary>
        public void PlayAudio()
        {
            if (!audioSource) return;
            if (!audioSource.clip) return;
            if (audioSource.isPlaying) return;
            
            audioSource.Play();
        }
    }
}
