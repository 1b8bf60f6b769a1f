/*
 * Wraps one xAPI statement so it can be sent to an LRS or round-tripped through JSON. Send turns
 * an exception thrown while saving into a failed LRSResponse. Deserialize fills this same instance
 * from the object that ToJObject writes.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System;
using TinCan;
using TinCan.LRSResponses;
using UnityEngine;
using MelvoRio.CantWaitToLearn.ExperienceApi.Util;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller.Requests
{
    /// <summary>
    /// Representation of the "SaveStatement" ExperienceAPIRequest.
    /// </summary>
    public class SaveStatementRequest : ExperienceApiRequest
    {
        /// <summary>
        /// Written under the "type" key so that a stored record names its request class.
        /// </summary>
        public string RequestType => nameof(SaveStatementRequest);
        public Statement Statement { get; set; }
        public bool IsProgrammeSpecific { get; set; }
        public string ProgrammeId { get; set; }

        /// <summary>
        /// Sends the request to the target LRS
        /// </summary>
        public override async UniTask<LRSResponse> Send()
        {
            Debug.Log($"[{GetType().Name}] Requesting to save xAPI statement with id: {Statement.id}. Containing: {Statement.GetReadableStatement()}.");
            try
            {
                // Both success and failure end up in Response, so callers read Success instead of
                // catching exceptions.
                var response = await TargetLRS.SaveStatementAsync(Statement);
                Response = response;
            }
            catch (Exception e)
            {
                Debug.LogError("[SaveStatementRequest] Exception thrown while attempting to save statement: " + e.Message);
                Response = new LRSResponse { success = false, errMsg = e.Message };
            }
            return Response;
        }

        public override JObject ToJObject()
        {
            // Shape: {type, statement, isProgrammeSpecific, programmeId}; Deserialize reads the
            // last three keys back.
            JObject resultObj = new JObject(
                new JProperty("type", RequestType),
                new JProperty("statement", Statement.ToJObject()),
                new JProperty("isProgrammeSpecific", IsProgrammeSpecific),
                new JProperty("programmeId", ProgrammeId)
            );

            return resultObj;
        }

        public override ExperienceApiRequest Deserialize(string jsonString)
        {
            try
            {
                // A parse failure or a missing key throws here and is only logged, so the returned
                // instance may keep earlier or default values; a missing isProgrammeSpecific key,
                // for example, leaves Statement set but ProgrammeId untouched.
                JObject jObject = JObject.Parse(jsonString);
                JObject statementObject = jObject["statement"] as JObject;
                Statement = new Statement(statementObject);
                IsProgrammeSpecific = jObject["isProgrammeSpecific"].ToObject<bool>();
                ProgrammeId = jObject["programmeId"].ToObject<string>();
            }
            catch (Exception e)
            {
                Debug.LogError($"[{nameof(SaveStatementRequest)}] Unable to deserialize, reason: {e}");
            }
            return this;
        }
    }
}
