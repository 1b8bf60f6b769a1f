// Stand-in for the Unity fork of Json.NET's Newtonsoft.Json.Utilities.AotHelper: AOT hints, no-ops on .NET (missing from Newtonsoft.Json 13.0.4).
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureType<T>()
        {
        }

        public static void EnsureList<T>()
        {
        }
    }
}
