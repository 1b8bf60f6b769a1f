/*
 * Subclasses TinCan's RemoteLRS unchanged, giving the app-wide store its own type for overload
 * resolution.
 */
using TinCan;

namespace MelvoRio.CantWaitToLearn.ExperienceApi.Controller
{
    public class AppRemoteLrs : RemoteLRS
    {
        public AppRemoteLrs(string     endpoint,
            string     username,
            string     password)
            : base(endpoint, username, password)
        {

        }
    }
}
