/*
 * Loads exercise and interaction configs from JSON files in the "content" area of the persistent
 * content service, and checks that content for gaps. Exercise configs are read once per id and
 * kept in a dictionary, and the concrete config class is chosen from each file's ExerciseType
 * field. Interaction configs are read from disk on every request. The audit methods walk every
 * exercise from GetAllExercises and follow the interaction references of ordered exercises. They
 * report ids or video filenames whose files are absent, or interaction files that no exercise
 * refers to. Reset empties the caches so the next read loads from disk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using MelvoRio.CantWaitToLearn.Programme.Provider;
using MelvoRio.CantWaitToLearn.Video;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Exercise
{
    public class ExerciseConfigProvider : IProgrammeResettableProvider
    {

        [Inject] protected PersistentContentService contentService;
        [Inject] protected VideoProvider videoProvider;

        /// <summary>
        /// Maps each exercise type to the config class its JSON is deserialized into. A type with
        /// no entry here cannot be loaded, and only OrderedExercise is listed.
        /// </summary>
        protected readonly Dictionary<ExerciseType, Type> exerciseEnumToConfig = new Dictionary<ExerciseType, Type>
        {
            { ExerciseType.OrderedExercise, typeof(OrderedExerciseConfig) },
        };

        /// <summary>
        /// Keyed by exercise id, filled by GetExerciseConfig and emptied by Reset; only successful
        /// loads are stored.
        /// </summary>
        protected Dictionary<string, BaseExerciseConfig> exerciseConfigs = new Dictionary<string, BaseExerciseConfig>();
        protected Dictionary<string, BaseInteractionData> interactionConfigs = new Dictionary<string, BaseInteractionData>();

        public List<BaseExerciseConfig> GetAllExercises(Predicate<BaseExerciseConfig> predicate = null)
        {
            // Reads and caches every exercise file found on disk, so the first call costs one load
            // per file. A file that fails to load gives a null entry here, and a null entry is
            // passed to the predicate and to the callers below.
            return contentService
                   .GetAllFileNamesWithoutExtension("content", "exercises", "*.json")
                   .Select(id => GetExerciseConfig(id))
                   .Where(config => predicate == null || predicate(config))
                   .Select(config => config)
                   .ToList();
        }

        /// <summary>
        /// Returns the cached config when there is one; otherwise loads exercises/&lt;id&gt;.json
        /// and caches it. When the file yields no config it returns null without caching, so the
        /// next call tries the load again.
        /// </summary>
        public BaseExerciseConfig GetExerciseConfig(string exerciseId)
        {
            if (exerciseConfigs.TryGetValue(exerciseId, out BaseExerciseConfig bec))
            {
                return bec;
            }

            var assetPath = "exercises/" + exerciseId + ".json";
            // The callback reads the ExerciseType value of the parsed object and returns the
            // matching class from exerciseEnumToConfig. It logs and returns null when the field is
            // absent or has no entry.
            var exerciseConfig = contentService.LoadJson<BaseExerciseConfig>("content", assetPath,
                jObj =>
                {
                    var exerciseTypeToken = jObj.GetValue("ExerciseType");
                    var exerciseType = exerciseTypeToken?.ToObject<ExerciseType>();
                    if (exerciseType != null && exerciseEnumToConfig.TryGetValue(exerciseType.Value, out var configType))
                    {
                        return configType;
                    }
                    Debug.LogError($"[{GetType().Name}] No Data type provided for exercise type: '{exerciseType}'");
                    return null;
                });

            if (exerciseConfig == null)
            {
                Debug.LogError($"[{GetType().Name}] No Exercise config found for '{exerciseId}'");
                return null;
            }


            // The TryGetValue above missed for this id, so Add never meets a duplicate key here.
            exerciseConfigs.Add(exerciseId, exerciseConfig);

            return exerciseConfig;
        }

        /// <summary>
        /// Not cached: each call reads and deserializes the file again. T sets which type it is
        /// read as, as GetMissingVideos does with the base type and then the video type.
        /// </summary>
        public T GetInteractionConfig<T>(string interactionId) where T : BaseInteractionData
        {
            var assetPath = "interactions/" + interactionId + ".json";
            return contentService.LoadJson<T>("content", assetPath);
        }

        public bool InteractionExists(string interactionId)
        {
            // Uses the same forward slash separator as GetInteractionConfig.
            return File.Exists(contentService.GetFullPath("content", "interactions/" + interactionId + ".json"));
        }

        /// <summary>
        /// Resolves the image filename against the "interaction-media" area rather than "content".
        /// </summary>
        public string GetInteractionImageFullPath(ImageReference reference)
        {
            return contentService.GetFullPath("interaction-media", reference.Filename);
        }

        /// <summary>
        /// Only OrderedExerciseConfig instances are inspected; the type test skips other exercises
        /// and null entries from failed loads.
        /// </summary>
        public List<string> GetMissingInteractions()
        {
            var allExercises = GetAllExercises();
            var missingInteractions = new List<string>();

            foreach (var exercise in allExercises)
            {
                if (exercise is OrderedExerciseConfig oec)
                {
                    foreach (InteractionReference interactionRef in oec.Interactions)
                    {
                        if (!InteractionExists(interactionRef.InteractionId))
                        {
                            missingInteractions.Add(interactionRef.InteractionId);
                        }
                    }
                }
            }

            // Sorting before Distinct gives each id once, in sorted order, because Distinct keeps
            // first occurrences in sequence; for example [b, a, b] becomes [a, b, b] and then [a,
            // b].
            missingInteractions.Sort((x, y) => x.CompareTo(y));

            return missingInteractions.Distinct().ToList();
        }

        public List<string> GetMissingVideos()
        {
            var allExercises = GetAllExercises();
            var missingVideos = new List<string>();

            foreach (var exercise in allExercises)
            {
                if (exercise is OrderedExerciseConfig oec)
                {
                    foreach (InteractionReference interactionRef in oec.Interactions)
                    {
                        // Loaded as the base type only to read InteractionType; a missing file is
                        // logged as a warning and is not added to the result.
                        var basicInteractionData = GetInteractionConfig<BaseInteractionData>(interactionRef.InteractionId);
                        if (basicInteractionData == null)
                        {
                            Debug.LogWarning("Missing interaction found: " + interactionRef.InteractionId);
                        }
                        else if (basicInteractionData.InteractionType == "WatchVideoInteraction")
                        {
                            // Loaded again as the video type to reach its video reference, whose
                            // full path comes from the video provider.
                            var watchVideoInteractionData = GetInteractionConfig<WatchVideoInteractionData>(interactionRef.InteractionId);
                            if (!File.Exists(videoProvider.GetVideoFullPath(watchVideoInteractionData.video)))
                            {
                                missingVideos.Add(watchVideoInteractionData.video.Filename);
                            }
                        }
                    }
                }
            }

            // Same sort-then-Distinct step as GetMissingInteractions, applied to video filenames.
            missingVideos.Sort((x, y) => x.CompareTo(y));

            return missingVideos.Distinct().ToList();
        }

        /// <summary>
        /// Compares every interaction file name on disk with the ids that ordered exercises refer
        /// to.
        /// </summary>
        public IEnumerable<string> GetUnusedInteractions()
        {
            var allInteractionAssets = contentService.GetAllFileNamesWithoutExtension("content", "interactions", "*.json");
            var allExercises = GetAllExercises();

            var usedInteractions = new List<string>();
            foreach (var exercise in allExercises)
            {
                if (exercise is OrderedExerciseConfig oec)
                {
                    foreach (InteractionReference interactionRef in oec.Interactions)
                    {
                        usedInteractions.Add(interactionRef.InteractionId);
                    }
                }
            }

            // Except is deferred and yields each name once, so the comparison runs only when the
            // caller enumerates the result.
            return allInteractionAssets.Except(usedInteractions);
        }
        /// <summary>
        /// Matches on membership of the competency string in each loaded exercise's Competencies
        /// list; null entries from failed loads are skipped.
        /// </summary>
        public List<OrderedExerciseConfig> GetExercisesWithCompetency(string competency)
        {
            var exerciseConfigs = new List<OrderedExerciseConfig>();
            var allExercises = GetAllExercises();
            foreach (var e in allExercises)
            {
                if (e != null && e.Competencies.Contains(competency))
                {
                    exerciseConfigs.Add(e as OrderedExerciseConfig);
                }
            }

            return exerciseConfigs;
        }
        /// <summary>
        /// Clears both caches synchronously and returns an already completed task.
        /// </summary>
        public UniTask Reset()
        {
            exerciseConfigs.Clear();
            interactionConfigs.Clear();
            return UniTask.CompletedTask;
        }
    }
}
