/*
 * One user's profile JSON plus that user's per-programme progress objects, as grouped by
 * ZipUserDataByGuid.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MelvoRio.CantWaitToLearn.User.Migration
{
    public class UserDataTuple
    {
        public JObject Profile { get; set; }
        public List<JObject> ProgressPerProgramme { get; set; } = new List<JObject>();
    }
}
