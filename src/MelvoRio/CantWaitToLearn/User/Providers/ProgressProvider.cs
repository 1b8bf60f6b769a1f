using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ChooseContext.Controller;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.User.Models;
using Zenject;

namespace MelvoRio.CantWaitToLearn.User.Providers
{
    using Programme = MelvoRio.CantWaitToLearn.Programme.Model.Programme;

    /// <summary>
    /// Provider class which is responsible for providing the available programme progress.
    /// </summary>
    public class ProgressProvider
    {
        /// <summary>
        /// The context mode is read at creation time, so providers made before a mode change keep
        /// their old storage.
        /// </summary>
        [Inject] private ChooseContext.Controller.GameContextController gameContextController;
        [Inject] private readonly ProgrammeLibrary programmeLibrary;
        [Inject] private readonly ProgrammeProgressProviderFactory.Factory programmeProgressProviderFactory;

        private Dictionary<string, IProgrammeProgressProvider> programmeProgressByProgrammeId = new Dictionary<string, IProgrammeProgressProvider>();

        public IEnumerable<IProgrammeProgressProvider> Progress => programmeProgressByProgrammeId.Values;

        /// <summary>
        /// Checks if a programme is currently active.
        /// </summary>
        public bool ThereIsAnActiveProgramme => programmeLibrary.CurrentProgramme != null;

        /// <summary>
        /// Initializes the programme progress provider.
        /// </summary>
        public async UniTask Initialize()
        {
            // Programmes are loaded one after another, each awaiting its Load.
            foreach (var programme in programmeLibrary.Programmes)
            {
                await CreateAndLoadProgrammeProgress(programme);
            }

            var registeredProgrammeIds = programmeLibrary.Programmes.Select(p => p.Id);
            Debug.Log($"[{GetType().Name}] Initialized progress for {programmeLibrary.Programmes.Count} programmes: {string.Join(", ", registeredProgrammeIds)}.");
        }

        /// <summary>
        /// Reset all the programme progress loaded.
        /// </summary>
        /// <returns></returns>
        public async UniTask Reset()
        {
            // Cleared first so every provider is rebuilt with the current context mode.
            programmeProgressByProgrammeId.Clear();
            await Initialize();
        }

        /// <summary>
        /// Create a progress provider for the specified programme, and load its progress data.
        /// This method is called for each programme known in the <see cref="ProgrammeLibrary"/> upon <see cref="Initialize"/>.
        /// </summary>
        /// <param name="programme"></param>
        /// <returns></returns>
        public async UniTask<IProgrammeProgressProvider> CreateAndLoadProgrammeProgress(Programme programme)
        {
            var programmeProgressProvider = programmeProgressProviderFactory.Create(programme, gameContextController.Mode);
            // Registered only after Load succeeds, so a failed load leaves no half-loaded entry.
            await programmeProgressProvider.Load();
            // Keyed by programme id; recreating a programme replaces its earlier provider.
            programmeProgressByProgrammeId[programme.Id] = programmeProgressProvider;
            return programmeProgressProvider;
        }

        /// <summary>
        /// Gets the user progress provider for any programme (by id).
        /// If no programme progress provider was registered yet, it will create and register a new one.
        /// </summary>
        /// <param name="programme"></param>
        /// <returns></returns>
        public async UniTask<IProgrammeProgressProvider> GetProgressForProgramme(Programme programme)
        {
            var id = programme.Id;
            // A missing provider is created and loaded on demand.
            if (!programmeProgressByProgrammeId.ContainsKey(id))
            {
                return await CreateAndLoadProgrammeProgress(programme);
            }

            return programmeProgressByProgrammeId[id];
        }

        /// <summary>
        /// Gets the user progress provider for the current programme.
        /// If no programme progress provider was registered yet, it will create and register a new one.
        /// </summary>
        /// <returns></returns>
        public async UniTask<IProgrammeProgressProvider> GetProgressForCurrentProgramme()
        {
            // Callers get null when no programme is current and must check for it.
            if (programmeLibrary.CurrentProgramme == null)
            {
                Debug.LogError($"[{GetType().Name}] GetProgressForCurrentProgramme, couldn't get progress as no programme is currently active.");
                return null;
            }

            return await GetProgressForProgramme(programmeLibrary.CurrentProgramme);
        }

        /// <summary>
        /// Gets the user progress provider for the current programme.
        /// If no programme progress provider was registered yet, it returns null.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Obsolete in favor of its async variant 'GetProgressForCurrentProgramme'.")]
        public IProgrammeProgressProvider GetProgressForCurrentProgrammeSync()
        {
            if (programmeLibrary.CurrentProgramme == null)
            {
                Debug.LogError($"[{GetType().Name}] GetProgressForCurrentProgramme, couldn't get progress as no programme is currently active.");
                return null;
            }

            // Unlike the async variant this never creates a provider, despite what the log text
            // says.
            if (!programmeProgressByProgrammeId.ContainsKey(programmeLibrary.CurrentProgramme.Id))
            {
                Debug.LogError($"[{GetType().Name}] GetProgressForCurrentProgramme, couldn't get progress for the '{programmeLibrary.CurrentProgramme.Id}' programme, as its provider is not yet registered. Creating a programme progress provider for '{programmeLibrary.CurrentProgramme.Id}'.");
                return null;
            }

            return programmeProgressByProgrammeId[programmeLibrary.CurrentProgramme.Id];
        }

        /// <summary>
        /// Get the user progress data for a specific programme (by id), for any user.
        /// If no programme progress provider was registered yet, it will create and register a new one.
        /// </summary>
        /// <param name="programmeId"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask<UserProgressData> GetUserProgressForProgramme(string programmeId, Guid userGuid)
        {
            if (!programmeProgressByProgrammeId.ContainsKey(programmeId))
            {
                Debug.Log($"[{GetType().Name}] GetUserProgressForProgramme, couldn't get progress for the '{programmeId}' programme, as its provider is not yet registered. Creating a programme progress provider for '{programmeId}'.");

                // If no provider is found, create a new one first.
                var programme = programmeLibrary.GetProgrammeById(programmeId);
                // An unknown programme id makes GetProgrammeById's result decide whether this
                // succeeds.
                await CreateAndLoadProgrammeProgress(programme);
            }

            var programmeProgress = programmeProgressByProgrammeId[programmeId];
            // Ensures a record exists before reading; GetProgressForUser would also create it.
            await programmeProgress.EnsureProgressForUser(userGuid);

            return await programmeProgress.GetProgressForUser(userGuid);
        }

        /// <summary>
        /// Set the user progress data for a specific programme (by id), for any user.
        /// If no programme progress provider was registered yet, it will print an error.
        /// </summary>
        /// <param name="programmeId"></param>
        /// <param name="userGuid"></param>
        /// <param name="userProgressData"></param>
        /// <param name="save">If true, will automatically save the newly set progress.</param>
        /// <returns></returns>
        public async UniTask SetUserProgressForProgramme(string programmeId, Guid userGuid, UserProgressData userProgressData, bool save = false)
        {
            // Unlike the getter this does not create a provider for an unknown programme.
            if (!programmeProgressByProgrammeId.ContainsKey(programmeId))
            {
                Debug.LogError($"[{GetType().Name}] SetUserProgressDataForProgramme, couldn't set progress for the '{programmeId}' programme, as it is not in the programme library.");
                return;
            }

            var programmeProgress = programmeProgressByProgrammeId[programmeId];
            // Awaited, so Save runs only after setting completes.
            await programmeProgress.SetProgressForUser(userGuid, userProgressData);
            if (save)
            {
                await programmeProgress.Save();
            }
        }

        /// <summary>
        /// Remove all programme progress for the given user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public async UniTask RemoveAllProgressForUser(Guid userGuid)
        {
            foreach (var programmeProgress in Progress)
            {
                // Each programme is saved right after removal so the deletion is persisted per
                // programme.
                await programmeProgress.RemoveProgressForUser(userGuid);
                await programmeProgress.Save();
            }
        }

        /// <summary>
        /// Returns the grade ids which are currently active within a programme (amongst all users).
        /// Returns a dictionary containing active grade ids for each programme.
        /// </summary>
        /// <returns></returns>
        public async UniTask<Dictionary<Programme, List<string>>> GetActiveGradesPerProgramme()
        {
            var activeGradesPerProgramme = new Dictionary<Programme, List<string>>();
            foreach (var programmeProgressProvider in Progress)
            {
                var uniqueActiveGradeIds = await programmeProgressProvider.GetActiveGradeIds();
                // Add throws if two providers share the same Programme instance.
                activeGradesPerProgramme.Add(programmeProgressProvider.Programme, uniqueActiveGradeIds.ToList());
            }

            return activeGradesPerProgramme;
        }
    }
}
