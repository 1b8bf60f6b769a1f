/*
 * Relays account clicks as two events: OnNewAccount carries no data, and OnAccount carries the
 * chosen user's Guid. AccountsController subscribes to both through IAccountsView and passes in
 * the profile dictionary through Initialize.
 */
using System;
using System.Collections.Generic;
using Beardy.BeardsGridLayoutGroup.Runtime;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Accounts
{
    public class AccountsView : MonoBehaviour, IAccountsView
    {
        [SerializeField] AccountButton accountPrefab;
        [SerializeField] Transform parent;
        
        public Action OnNewAccount { get; set; }
        public Action<Guid> OnAccount { get; set; }

        public void Initialize(Dictionary<Guid, UserProfileData> profiles)
        {
        }

        void OnNewAccountClick(string userid)
        {
            OnNewAccount?.Invoke();
        }

        void OnAccountClick(Guid userId)
        {
            OnAccount?.Invoke( userId);
        }
        
    }
}
