/*
 * Loads everything the library's current programme needs into the app's shared providers, after
 * clearing what a previous programme left behind. It does nothing when no programme is current, so
 * ChangeProgrammeCommand sets the programme before calling it. The steps run in a fixed order:
 * resettable providers are cleared, the remote content location is set, then fonts, colors and
 * localization load, and finally the asset providers load their collections.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Colors;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Gameworld;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Localization;
using MelvoRio.CantWaitToLearn.Overworld;
using MelvoRio.CantWaitToLearn.Programme.Model;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.RemoteContent;
using MelvoRio.CantWaitToLearn.Scenes.GamesPerBuilding;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Programme.Controller
{
    /// <summary>
    /// Loads all the files that are required to start a specified programme.
    /// </summary>
    public class ResetCurrentProgrammeContentCommand
    {
        [Inject] private readonly ProgrammeLibrary programmeLibrary;
        [Inject] private readonly FontProvider fontProvider;
        [Inject] private readonly RuntimeColorProvider colorProvider;
        [Inject] private readonly PersistentContentService persistentContentService;
        [Inject] private readonly IRemoteContentService remoteContentService;
        [Inject] private readonly LocalizationProvider localizationProvider;
        [Inject] private readonly MajorUpgradesImageProvider majorUpgradesImageProvider;
        [Inject] private readonly MinorUpgradesImageProvider minorUpgradesImageProvider;
        [Inject] private readonly InteractionItemProvider interactionItemProvider;
        [Inject] private readonly RewardProvider rewardProvider;
        [Inject] private readonly GradeDataProvider gradeDataProvider;
        [Inject] private readonly GradeBackgroundsImageProvider gradeBackgroundsImageProvider;
        [Inject] private readonly CharactersImageProvider charactersImageProvider;
        [Inject] private readonly GamesPerBuildingImageProvider gamesPerBuildingImageProvider;
        [Inject] private readonly SpritesheetProvider spritesheetProvider;
        [Inject] private readonly OverworldConfigProvider overworldConfigProvider;
        /// <summary>
        /// Every binding of IProgrammeResettableProvider, injected as a list. All of them are reset
        /// together before any new content loads.
        /// </summary>
        [Inject] private readonly List<IProgrammeResettableProvider> programmeResettableProviders;
        
        public async UniTask Execute()
        {
            // With no current programme there is nothing to load, so the call returns without
            // touching any provider, including the resettable ones.
            if (!programmeLibrary.HasCurrentProgramme)
            {
                return;
            }

            var currentProgramme = programmeLibrary.CurrentProgramme;
            var programmeId = currentProgramme.Id;

            // Resets run at the same time, and all of them must finish before loading begins. This
            // way no provider still holds the previous programme's data while the new one loads.
            await UniTask.WhenAll(programmeResettableProviders.Select(p => p.Reset()));

            Debug.Log($"[{GetType().Name}] Loading programme content for '{programmeId}' programme.");
            // Set the full programme base url, since we now know which programme will be loaded.
            remoteContentService.LoadProgrammeContent(currentProgramme);

            Debug.Log($"[{GetType().Name}] Loading fonts for '{programmeId}' programme.");
            // DefaultFont always holds a reference when built by ProgrammeMapper, falling back to
            // the first font or to one with null fields. Fonts may be null when the config had
            // none.
            await fontProvider.AddFonts(currentProgramme.Fonts);
            fontProvider.SetDefaultFont(currentProgramme.DefaultFont);

            await colorProvider.AddColors(currentProgramme.Colors);

            Debug.Log($"[{GetType().Name}] Loading localization files for '{programmeId}' programme.");
            // Every .csv file under the persistent localization folder is read synchronously and
            // passed to the localization provider one file at a time. If no files are found, no
            // localization is loaded.
            var allFilePaths = persistentContentService.GetAllFileFullPaths("localization", "", "*.csv");
            foreach (var path in allFilePaths)
            {
                Debug.Log($"[{GetType().Name}] Loading programme localization from (remote) content at '{path}'.");
                string content = File.ReadAllText(path);
                localizationProvider.LoadLocalization(content);
            }
            
            Debug.Log($"[{GetType().Name}] Loading providers for '{programmeId}' programme.");
            // Important to load providers after all base urls and programme have been set, as they load assets required for the game.
            minorUpgradesImageProvider.LoadEntryCollection();
            majorUpgradesImageProvider.LoadEntryCollection();
            interactionItemProvider.LoadEntryCollection();
            rewardProvider.LoadEntryCollection();
            gradeDataProvider.LoadConfigFromJson(null);
            gradeBackgroundsImageProvider.LoadEntryCollection();
            charactersImageProvider.LoadEntryCollection();
            gamesPerBuildingImageProvider.LoadEntryCollection();
            spritesheetProvider.LoadEntryCollection();
            overworldConfigProvider.GetConfig();
        }
        
        public class Factory : PlaceholderFactory<ResetCurrentProgrammeContentCommand> { }
    }
}
