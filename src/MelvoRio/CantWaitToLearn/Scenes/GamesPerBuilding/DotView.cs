/*
 * Shows one clickable progress dot that swaps between a completed and an uncompleted child object
 * and reports its id when clicked. Init assigns the id and state, and EnlargeDot tweens both
 * children between two sizes.
 */
using System;
using Cdm.Scripts.Gameplay.Building;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding
{
    public class DotView : MonoBehaviour
    {
        [SerializeField] private GameObject CompletedDot;
        [SerializeField] private GameObject UncompletedDot;
        public Action<int> OnDotClick { get; set; }
        Button button;
        int id;

        private void Awake()
        {
            button = GetComponent<Button>();
            // Clicks pass the id stored by Init to OnDotClick; before Init runs that id is 0.
            button.onClick.AddListener(OnButtonClick);
        }

        public void Init(int id, bool isCompleted = false)
        {
            this.id = id;
            // The punch animation for a completed dot is started but not awaited.
            SetCompleted(isCompleted).Forget();
        }

        void OnButtonClick()
        {
            OnDotClick?.Invoke(id);
        }

        public async UniTask SetCompleted(bool isCompleted)
        {

            if (isCompleted)
            {
                CompletedDot.SetActive(true);
                UncompletedDot.SetActive(false);
               // Only the switch to completed plays a punch, and the returned task ends when that
               // tween finishes.
               await CompletedDot.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 10, 0.5f).ToUniTask();
            }
            else
            {
                CompletedDot.SetActive(false);
                UncompletedDot.SetActive(true);
            }
        }

        public void EnlargeDot(bool enlarge)
        {
            // Both children tween to 65 by 65 when enlarged and back to 44 by 44 otherwise, over
            // 0.3 seconds; missing children or RectTransforms are skipped.
            Vector2 targetSize = enlarge ? new Vector2(65, 65) : new Vector2(44, 44);

            if (CompletedDot != null)
            {
                RectTransform completedDotRectTransform = CompletedDot.GetComponent<RectTransform>();
                if (completedDotRectTransform != null)
                {
                    completedDotRectTransform.DOSizeDelta(targetSize, 0.3f);
                }
            }

            if (UncompletedDot != null)
            {
                RectTransform uncompletedDotRectTransform = UncompletedDot.GetComponent<RectTransform>();
                if (uncompletedDotRectTransform != null)
                {
                    uncompletedDotRectTransform.DOSizeDelta(targetSize, 0.3f);
                }
            }
        }
        
        
    }
}
