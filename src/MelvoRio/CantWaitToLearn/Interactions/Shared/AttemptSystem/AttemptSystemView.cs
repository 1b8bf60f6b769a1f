/*
 * Builds one attempt icon per life, shows the canvas, and animates the icon that matches each new
 * life count.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.AttemptSystem
{
    public class AttemptSystemView : MonoBehaviour
    {
        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private AttemptImageView bossLevelAttemptImagePrefab;

        [SerializeField]
        private Transform attemptsContainer;

        [Inject]
        private DiContainer diContainer;

        [HideInInspector]
        public List<AttemptImageView> AttemptImageViews = new List<AttemptImageView>();

        /// <summary>
        /// Icons are created through the container so they receive injection; those at index
        /// livesLeft or above start empty, e.g. 3 total with 2 left leaves index 2 empty.
        /// </summary>
        public void Init(int totalLives, int livesLeft)
        {
            for (int i = 0; i < totalLives; i++)
            {
                AttemptImageView attemptImageView = diContainer.InstantiatePrefabForComponent<AttemptImageView>(bossLevelAttemptImagePrefab.gameObject, attemptsContainer);
                attemptImageView.SetImage(i >= livesLeft);
                AttemptImageViews.Add(attemptImageView);
            }

            Show();
        }

        /// <summary>
        /// livesLeft is also the index of the icon just lost: going from 3 lives to 2 animates
        /// index 2, and negative counts are ignored.
        /// </summary>
        public void UpdateAttemptsCount(int livesLeft)
        {
            if (livesLeft < 0) { return; }
            AttemptImageViews[livesLeft].Animate();
        }

        private void Show()
        {
            canvas.enabled = true;
        }

        public void Hide()
        {
            canvas.enabled = false;
        }
    }
}
