/*
 * Profile of one player held as UniRx reactive properties, so code can subscribe to single fields
 * or, through ObserveAnyChange, to the whole profile.
 */
using System;
using UniRx;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Controllers;
using MelvoRio.CantWaitToLearn.Utils;
using Observable = UniRx.Observable;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    public class UserProfileData : UserData
    {
        public ReactiveProperty<string> PlayerName { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<UserType> PlayerType { get; set; } = new ReactiveProperty<UserType>();
        public ReactiveProperty<int> PlayerGroup { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<bool> PlayerConsentPrefs { get; set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<int> PlayerAge { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<int> PlayerYearOfBirth { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> PlayerGender { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> PlayerMail { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> PlayerAvatarId { get; set; } = new ReactiveProperty<string>();
        public ReactiveDictionary<string, bool> PlayerMailPrefs { get; set; } = new ReactiveDictionary<string, bool>();
        /// <summary>
        /// Each new instance starts with a freshly generated Guid.
        /// </summary>
        public ReactiveProperty<Guid> PlayerGuid { get; set; } = new ReactiveProperty<Guid>(Guid.NewGuid());
        public ReactiveProperty<string> ExternalServiceId { get; set; } = new ReactiveProperty<string>();
        [JsonIgnore]
        public bool IsTeacher => PlayerType?.Value == UserType.Teacher;

        /// <summary>
        /// Gets an observable that will trigger when the profile data changes to be able to save it on the app cloud
        /// </summary>
        /// <returns></returns>
        public IObservable<UserProfileData> ObserveAnyChange()
        {
            // Merges the change streams of ten fields and maps each emission to this same
            // instance, so subscribers get the live object, not a copy. PlayerType,
            // ExternalServiceId and the inherited version are not merged, so changing only those
            // emits nothing.
            return Observable.Merge(
                PlayerName.ObserveAnyChange(), PlayerMail.ObserveAnyChange(), 
                PlayerMailPrefs.ObserveAnyChange(), PlayerGroup.ObserveAnyChange(), 
                PlayerYearOfBirth.ObserveAnyChange(), PlayerGuid.ObserveAnyChange(), 
                PlayerAge.ObserveAnyChange(), PlayerConsentPrefs.ObserveAnyChange(), 
                PlayerGender.ObserveAnyChange(), PlayerAvatarId.ObserveAnyChange()).Select(_ =>  this);
        }


    }
}
