/*
 * Drives the avatar picker. On Start it hooks the view's events, fills the grid and chooses
 * between editing and onboarding mode. If the current profile holds an avatar id the view knows,
 * that avatar is preselected; otherwise the default is picked and the view is shown. On confirm,
 * the chosen id is written into a profile and saved through the data provider, and then the view
 * is hidden.
 */
using System;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.User.Models;
using MelvoRio.CantWaitToLearn.User.Providers;
using MelvoRio.CantWaitToLearn.User.Services;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Onboarding
{
    public class AvatarSelectionController : MonoBehaviour
    {
        [Inject] 
        private AvatarSelectionView view;
        [Inject]
        protected IUserService userService;
        [Inject] 
        protected IUserDataProvider userDataProvider;

        private bool isOnboarding;
        
        private void Start()
        {
            view.AvatarButtonClicked += OnAvatarSelected;
            view.ConfirmButtonClicked += OnConfirmButtonClicked;
            Initialize();
        }

        private void Initialize()
        {
            view.Populate();
            
            // The editing branch can dereference Profile because HasValidAvatarId is false for a
            // null profile; unlike the onboarding branch, it does not activate the view itself.
            if (HasValidAvatarId())
            {
                view.SetAccountToEdit(userService.Profile.PlayerGuid.Value);
                view.SelectAvatarById(userService.Profile.PlayerAvatarId.Value);
                isOnboarding = false;
            }
            else
            {
                if (userService.Profile != null)
                {
                    view.SetAccountToEdit(userService.Profile.PlayerGuid.Value);
                }

                isOnboarding = true;
                view.SelectDefaultAvatar();
                view.gameObject.SetActive(true);
            }
        }

        private bool HasValidAvatarId()
        {
            // False for a null profile, a null avatar id, or an id missing from the populated
            // tiles. It must therefore run after view.Populate, or the collection is empty and the
            // result is always false.
            return userService.Profile == null 
                ? false 
                : userService.Profile.PlayerAvatarId.Value != null && view.AvatarImageCollection.Keys.Contains(userService.Profile.PlayerAvatarId.Value);
        }

        private void OnAvatarSelected(string id)
        {
            view.SelectAvatarById(id);
        }

        private void OnConfirmButtonClicked(Guid guid)
        {
            // Onboarding writes to the current profile, while editing looks up the profile for the
            // guid given to SetAccountToEdit; if that lookup yields null, nothing is saved but the
            // view still hides.
            UserProfileData user = isOnboarding ? userService.Profile : userDataProvider.GetUserProfileByPlayerGuid(guid);
            
            if (user != null)
            {
                StoreSelectedAvatar(user);
            }

            view.gameObject.SetActive(false);
        }

        /// <summary>
        /// If no tile is selected, GetSelectedAvatarId returns an empty string, and that empty
        /// string is what gets stored and saved.
        /// </summary>
        private void StoreSelectedAvatar(UserProfileData user)
        {
            // store in user model
            user.PlayerAvatarId.Value = view.GetSelectedAvatarId();

            // processing to persistency
            userDataProvider.SaveUserProfile(user.PlayerGuid.Value, user);
        }
    }
}
