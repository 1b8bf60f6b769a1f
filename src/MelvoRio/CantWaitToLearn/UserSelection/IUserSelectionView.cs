/*
 * Describes a view that receives profiles keyed by Guid through Initialize and reports choices
 * through the OnAccount and OnNewAccount callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.User.Models;

namespace MelvoRio.CantWaitToLearn.UserSelection
{
    public interface IUserSelectionView
    {
        Action<Guid> OnAccount { get; set; }
        Action OnNewAccount { get; set; }
        Button BackButton { get; }
        void Initialize(Dictionary<Guid, UserProfileData> profiles);
    }
}
