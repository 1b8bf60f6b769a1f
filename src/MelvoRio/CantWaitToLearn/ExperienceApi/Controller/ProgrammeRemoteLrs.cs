using TinCan;
using TinCan.LRSResponses;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Programme.Model;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    /// <summary>
    /// Special LRS implementation that stores the active programme
    /// </summary>
    public class ProgrammeRemoteLrs : RemoteLRS
    {
        public Programme.Model.Programme Programme { get; set; }

        /// <summary>
        /// Endpoint and credentials are passed unchanged to the TinCan RemoteLRS base.
        /// </summary>
        public ProgrammeRemoteLrs(string endpoint, string username, string password) : base(endpoint, username, password)
        {
   
        }
    }
}
