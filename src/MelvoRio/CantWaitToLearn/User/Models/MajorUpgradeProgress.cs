using Newtonsoft.Json;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.User.Models
{
    public class MajorUpgradeProgress
    {
        public string MajorUpgradeId;
        /// <summary>
        /// Only the id and lock state are saved; Config is filled from the curriculum.
        /// </summary>
        public bool IsLocked;
        
        /// <summary>
        /// This are config pulled from the grade programme data
        /// </summary>
        [JsonIgnore]
        public MajorUpgrade Config { get; set; }
    }
}
