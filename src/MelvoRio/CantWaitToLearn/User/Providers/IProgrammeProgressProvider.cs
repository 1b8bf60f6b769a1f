/*
 * Declares per-programme storage of user progress under PersistencePlayerPrefsKey. It loads and
 * saves, creates, checks, fetches, sets and removes progress for each user Guid, and reads a
 * user's grade. Every member except the key and Programme is async and returns a UniTask.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MelvoRio.CantWaitToLearn.GoogleClassroom;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using UniRx;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Authentication;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    public interface IProgrammeProgressProvider
    {
        string PersistencePlayerPrefsKey { get; }
        Programme.Model.Programme Programme { get; }

        UniTask Load();
        UniTask Save();

        UniTask EnsureProgressForUser(System.Guid userGuid);
        UniTask CreateProgressForUser(System.Guid userGuid);
        UniTask<bool> HasProgressForUser(System.Guid userGuid);
        UniTask RemoveProgressForUser(System.Guid userGuid);

        UniTask<UserProgressData> GetProgressForUser(System.Guid userGuid);
        UniTask SetProgressForUser(System.Guid userGuid, UserProgressData userProgressData);
        UniTask<Dictionary<System.Guid, UserProgressData>> GetProgressForAllUsers();

        UniTask<System.Collections.Generic.IEnumerable<string>> GetActiveGradeIds();
        /// <summary>
        /// SetUserGrade takes an int grade, while GetCurrentUserGradeId returns a string id and
        /// GetCurrentUserGradeIndex returns an int.
        /// </summary>
        UniTask SetUserGrade(Guid userGuid, int grade);
        UniTask<GradeProgress> GetCurrentUserGradeProgress(Guid userGuid);
        UniTask<string> GetCurrentUserGradeId(Guid userGuid);
        UniTask<int> GetCurrentUserGradeIndex(Guid userGuid);
        UniTask<float> GetGradeProgress(System.Guid userGuid);
    }
}
