/*
 * Moves a cached content layout that sits directly under the cache root into a subdirectory for
 * one fixed programme, then builds a chunked assets manifest from that programme's extracted
 * videos. ExecuteMigrations does the file-system work synchronously, logging any exception and the
 * time taken instead of throwing. ExecuteMigrateToChunksManifests handles programmes one at a time
 * and acts only for the fixed programme. It proceeds only when both extracted libraries exist and
 * no assets manifest is stored yet. It then gathers every grade's video interactions, persists one
 * archive meta per grade, writes the manifest and resets the grade provider.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.FileSystem.Util;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using Zenject;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    public class ContentCacheMigrator : IContentCacheMigrator
    {
        /// <summary>
        /// The only programme this class migrates; every other programme id makes
        /// ExecuteMigrateToChunksManifests return at once.
        /// </summary>
        const string MigratableProgrammeId = "ua-uk-math";

        /// <summary>
        /// These fields are filled by Zenject field injection, so they stay null until the
        /// container injects this instance.
        /// </summary>
        [Inject]
        private readonly RemoteContentService remoteContentService;
        [Inject]
        private readonly GradeDataProvider gradeDataProvider;
        [Inject]
        private readonly ExerciseConfigProvider exerciseConfigProvider;

        /// <summary>
        /// The work is synchronous and wrapped in one try block. An exception from any step skips
        /// all later steps and is only logged, so the returned task always completes successfully.
        /// </summary>
        public Task ExecuteMigrations()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                // Move the full-content directory into the ua-uk-math subdirectory if it exists (if not doing a fresh install)
                var originalFullContentCachePath = Path.Combine(PersistentContentService.CachePath, "full-content");
                var originalContentManifestPath = Path.Combine(PersistentContentService.CachePath, "ContentManifest.json");
                var destinationFullContentCachePath = Path.Combine(PersistentContentService.CachePath, MigratableProgrammeId, "full-content");
                var destinationContentManifestPath = Path.Combine(PersistentContentService.CachePath, MigratableProgrammeId, "ContentManifest.json");
                // Moving only when the destination is absent keeps a repeated run from overwriting
                // an already migrated copy. After a successful move the original is gone, so the
                // next check cannot fire for it.
                if (Directory.Exists(originalFullContentCachePath) && !Directory.Exists(destinationFullContentCachePath))
                {
                    Debug.Log($"[{GetType().Name}] Non programme specific cached full-content found! Moving it to its own {MigratableProgrammeId} programme directory.");
                    FileSystemUtils.EnsureDirectoryToFilePathExists(destinationFullContentCachePath);
                    Directory.Move(originalFullContentCachePath, destinationFullContentCachePath);
                }

                // This fires only if both directories existed before the move step; the
                // per-programme copy is kept and the old one is deleted recursively.
                if (Directory.Exists(originalFullContentCachePath) && Directory.Exists(destinationFullContentCachePath))
                {
                    Debug.Log($"[{GetType().Name}] Both single-programme and multi-programme full-content directories exist. Deleting the single-programme full-content directory.");
                    Directory.Delete(originalFullContentCachePath, true);
                }

                // Same move-if-absent rule as for the directory, applied to the manifest file.
                if (File.Exists(originalContentManifestPath) && !File.Exists(destinationContentManifestPath))
                {
                    Debug.Log($"[{GetType().Name}] Non programme specific cached content manifest found! Moving it to its own {MigratableProgrammeId} programme directory.");
                    FileSystemUtils.EnsureDirectoryToFilePathExists(destinationContentManifestPath);
                    File.Move(originalContentManifestPath, destinationContentManifestPath);
                }

                // Reached only when both manifest files already existed; the root-level one is
                // discarded.
                if (File.Exists(originalContentManifestPath) && File.Exists(destinationContentManifestPath))
                {
                    Debug.Log($"[{GetType().Name}] Both single-programme and multi-programme ContentManifest.json files exist. Deleting the single-programme ContentManifest.json.");
                    File.Delete(originalContentManifestPath);
                }

                // Move the content directory which is inside full-content to the right subdirectory i.e.: ua-uk-math/content
                var destinationContentCachePath = Path.Combine(PersistentContentService.CachePath, MigratableProgrammeId, "content");
                // Only the first entry from GetDirectories becomes the content directory, so with
                // several subdirectories the rest are deleted along with full-content. For
                // example, ua-uk-math/full-content/X becomes ua-uk-math/content, then full-content
                // is removed. With no subdirectory, full-content is still deleted and no content
                // directory is created.
                if (Directory.Exists(destinationFullContentCachePath) && !Directory.Exists(destinationContentCachePath))
                {
                    var contentSubDirectory = Directory.GetDirectories(destinationFullContentCachePath).FirstOrDefault();
                    if (contentSubDirectory != null)
                    {
                        Directory.Move(contentSubDirectory, destinationContentCachePath);
                    }
                    Directory.Delete(destinationFullContentCachePath, true);
                }

                //Delete the ContentManifest.json for this programme
                if (File.Exists(destinationContentManifestPath))
                {
                    // Runs whenever the file is present, including one moved there earlier in this
                    // same call.
                    File.Delete(destinationContentManifestPath);
                }
            }
            catch (System.Exception ex)
            {
                // Nothing is rethrown, so callers cannot tell a failed migration from a successful
                // one.
                Debug.LogError($"[{GetType().Name}] MigrateCachedData - Unable to migrate cache data. Exception: {ex.GetType().Name} Message: {ex.Message} Stack Trace:\n {ex.StackTrace}");
            }
            finally
            {
                stopWatch.Stop();
                Debug.Log($"[StartupController] MigrateCachedData took {stopWatch.ElapsedMilliseconds} milliseconds");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each programme is awaited in turn, so one programme's grade reset finishes before the
        /// next programme starts.
        /// </summary>
        public async Task ExecuteMigrateToChunksManifests(IEnumerable<Programme.Model.Programme> programmes)
        {
            foreach (var programme in programmes)
            {
                await ExecuteMigrateToChunksManifests(programme);
            }
        }

        public async Task ExecuteMigrateToChunksManifests(Programme.Model.Programme programme)
        {
            if (programme.Id != MigratableProgrammeId)
            {
                return;
            }

            var libraryIds = new[] { "videos", "content" };

            var contentPath = Path.Combine(RemoteContentService.GetContentExtractedPath(programme));
            // Both the videos and content libraries must be extracted; if either is missing there
            // is nothing to build a manifest from.
            if (!libraryIds.All(libraryId => Directory.Exists(Path.Combine(contentPath, libraryId))))
            {
                return;
            }

            // An existing manifest means migration already happened, so rerunning is a no-op.
            // Because the manifest is written only after all grades, a failure mid-loop leaves
            // none and a later call starts again.
            var currentManifest = remoteContentService.GetAssetsManifestForProgramme(programme, true, true);
            if (currentManifest != null)
            {
                return;
            }

            // The list is empty, so CommonPackageIds starts empty and Packages holds only the
            // per-grade packages added below.
            var commonPackages = new List<PackageArchiveManifest>();
            var assetsManifest = new RemoteAssetsManifest()
            {
                CommonPackageIds = commonPackages.Select(package => package.Id).ToList(),
                Chunks = new List<ContentChunk>(),
                Packages = new List<PackageArchiveManifest>(commonPackages)
            };

            // fetch all exercises and find any videos in every single exercise
            remoteContentService.LoadProgrammeContent(programme);
            foreach (var grade in gradeDataProvider.Grades)
            {
                // Paths use forward slashes whatever the platform separator; for example, a
                // filename intro.mp4 gives videos/intro.mp4. Nothing removes duplicates, so a
                // video used by two exercises in a grade is listed twice.
                var assets = GetVideosForGrade(grade)
                    .Select(videoReference => new FileInPackage()
                    {
                        PathInArchive = Path.Combine("videos", videoReference.Filename).Replace("\\", "/"),
                        Version = "0"
                    })
                    .ToList();

                // One package per grade: grade id g1 yields package videos-g1 and a chunk with id
                // g1 that references only that package.
                var packageManifest = new PackageArchiveManifest()
                {
                    Id = $"videos-{grade.GradeId}",
                    Version = "0",
                    Assets = assets
                };

                var chunk = new ContentChunk()
                {
                    Id = grade.GradeId,
                    GradeId = grade.GradeId,
                    PackageIds = new List<string>() { packageManifest.Id }
                };

                // The meta lists exactly the same archive paths as the package's assets.
                var packageMeta = new PackageArchiveMeta
                {
                    PackageId = packageManifest.Id,
                    Files = assets.Select(file => file.PathInArchive).ToList()
                };

                assetsManifest.Chunks.Add(chunk);
                assetsManifest.Packages.Add(packageManifest);

                // Metas are persisted per grade, before the manifest is written.
                remoteContentService.PersistArchiveMeta(programme, packageMeta);
            }

            // The manifest is written once, after every grade has its chunk and package.
            remoteContentService.PersistAssetsManifest(programme, assetsManifest, true);

            // The grade provider is reset only after the new manifest is persisted.
            await gradeDataProvider.Reset();
        }

        /// <summary>
        /// The walk goes from buildings to lessons to configuration entries to exercise configs,
        /// keeping only ordered exercises. Each interaction config is then fetched twice, once to
        /// check the type name and once to read the video. The query is lazy and runs when ToList
        /// enumerates it.
        /// </summary>
        private IEnumerable<VideoReference> GetVideosForGrade(Grade grade)
        {
            return grade.Buildings
                .SelectMany(building => building.Lessons)
                .SelectMany(lesson => lesson.Configuration)
                .Select(buttonConfig => exerciseConfigProvider.GetExerciseConfig(buttonConfig.ExerciseId))
                .Where(exercise => exercise != null && exercise is OrderedExerciseConfig)
                .Cast<OrderedExerciseConfig>()
                .SelectMany(exercise => exercise.Interactions)
                .Where(interactionReference => exerciseConfigProvider.GetInteractionConfig<BaseInteractionData>(interactionReference.InteractionId).InteractionType == "WatchVideoInteraction")
                .Select(interactionReference => exerciseConfigProvider.GetInteractionConfig<WatchVideoInteractionData>(interactionReference.InteractionId))
                .Select(interaction => interaction.video);
        }
    }
}
