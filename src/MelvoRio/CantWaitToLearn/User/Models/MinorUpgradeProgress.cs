/*
 * Serialized lock state of one minor upgrade by id; its curriculum config is attached at runtime,
 * not saved.
 */
using System;
using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    [Serializable]
    public class MinorUpgradeProgress
    {
        public string MinorUpgradeId;
        public bool IsLocked;
        
        [JsonIgnore]
        public MinorUpgrade Config { get; set; }

    }
}
