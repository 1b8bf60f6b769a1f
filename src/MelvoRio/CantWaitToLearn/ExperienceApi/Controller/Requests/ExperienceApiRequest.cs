/*
 * Abstract base for xAPI requests: subclasses send themselves to TargetLRS, store the outcome in
 * Response, and convert to and from JSON for persistence.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinCan;
using TinCan.LRSResponses;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller.Requests
{
    /// <summary>
    /// Blueprint for an xAPI request
    /// </summary>
    public abstract class ExperienceApiRequest
    {
        [JsonIgnore] public RemoteLRS TargetLRS { get; set; }
        /// <summary>
        /// Null until Send assigns it, and Success dereferences it, so Success needs Send to have
        /// run first.
        /// </summary>
        [JsonIgnore] public LRSResponse Response { get; set; }
        /// <summary>
        /// Result of the request.
        /// </summary>
        [JsonIgnore] public bool Success { get => Response.success; }

        public abstract UniTask<LRSResponse> Send();
        public abstract JObject ToJObject();
        public abstract ExperienceApiRequest Deserialize(string jsonString);
    }
}
