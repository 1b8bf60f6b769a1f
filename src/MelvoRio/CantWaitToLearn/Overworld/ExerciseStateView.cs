/*
 * Drives one exercise's status card on a world-space canvas: portrait, star row, badge and lock
 * icon. Initialize must run first, because it stores the sprites that SetState later chooses from
 * and points the canvas at the injected camera. SubscribeToPlayerMail ties the lock icon to the
 * player's mail.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class ExerciseStateView : MonoBehaviour
    {
        [SerializeField] protected Image characterPortrait;
        [SerializeField] protected List<Image> stars;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected Sprite fillStar;
        [SerializeField] protected Sprite emptyStar;
        [SerializeField] protected Button button;
        [SerializeField] protected Image badge;
        [SerializeField] protected Sprite emptyBadgeSprite;
        [SerializeField] protected Image locked;
        /// <summary>
        /// The installer binds this to the neighborhood view's UI world camera.
        /// </summary>
        [Inject] protected Camera targetCamera;
        [Inject] protected IUserService userService;

        protected Sprite portraitInfected;
        protected Sprite portraitCleared;
        protected Sprite badgeSprite;

        public Button Button { get => button; }

        private void SubscribeToPlayerMail() {

            // Every emitted mail value updates the icon, and AddTo(this) disposes the subscription
            // when this component is destroyed.
            this.userService.Profile.PlayerMail.Subscribe(
                x => {
                    // Disable the locked icon if the player is not a guest user. Therefore enabling when a user is a guest.
                    bool enableLockedIcon = string.IsNullOrEmpty(x);
                    
                    this.locked.gameObject.SetActive(enableLockedIcon);
                }
            ).AddTo(this);
        }

        public void Initialize(Sprite portraitInfected, Sprite portraitCleared, Sprite badgeSprite, ExerciseType exerciseType)
        {
            this.portraitInfected = portraitInfected;
            this.portraitCleared = portraitCleared;
            this.badgeSprite = badgeSprite;

            canvas.worldCamera = targetCamera;

            foreach (var star in stars)
                star.enabled = true; // HACK: For some reason Unity turns off the stars by default, but we need them yo be there...

            // Hides the badge's parent object, so the badge stays hidden even though SetState
            // keeps assigning its sprite.
            badge.transform.parent.gameObject.SetActive(false);
        }

        public void SetState(bool isUnlocked, int starsScore, bool isCompleted)
        {
            // A locked exercise deactivates the whole card, but the sprites below are still
            // assigned.
            gameObject.SetActive(isUnlocked);

            characterPortrait.sprite = isCompleted ? portraitCleared : portraitInfected;
            badge.sprite = isCompleted ? badgeSprite : emptyBadgeSprite;

            // Star i is filled when i < starsScore: with three stars and a score of 2, stars 0 and
            // 1 are filled and star 2 is empty; a score of 0 empties them all.
            for (int i = 0; i < stars.Count; i++)
                stars[i].sprite = i < starsScore ? fillStar : emptyStar;
        }
    }
}
