/*
 * Account view contract. Initialize takes profiles keyed by Guid, and the callbacks report a
 * new-account request or an account's Guid.
 */
using System;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.Accounts
{
    public interface IAccountsView
    {
        Action OnNewAccount { get; set; }
        Action<Guid> OnAccount { get; set; }

        void Initialize(Dictionary<Guid, UserProfileData> profiles);
    }
}
