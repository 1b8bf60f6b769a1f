/*
 * Abstract serializable base for exercise configurations. Id mirrors ExerciseId, CharacterId reads
 * through the optional character profile, and each subclass fixes its ExerciseType.
 */
using System;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Content;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    [Serializable]
    public abstract class BaseExerciseConfig
    {
        public string Id => ExerciseId;
        public string Name;

        public string ExerciseId;

        /// <summary>
        /// Gives null instead of throwing when no character profile is assigned.
        /// </summary>
        public string CharacterId => Character != null ? Character.CharacterId : null;
        public CharacterProfile Character;

        /// <summary>
        /// Starts as an empty array, so it can be iterated without a null check unless it is later
        /// set to null.
        /// </summary>
        public string[] Competencies { get; set; } = Array.Empty<string>();

        public bool SingleRound { get; set; }

        public bool IsOptional { get; set; }

        public bool IsStreamingContent { get; set; }

        public abstract ExerciseType ExerciseType { get; }
    }
}
