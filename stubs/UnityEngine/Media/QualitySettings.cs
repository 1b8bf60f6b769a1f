// Stand-in for UnityEngine.QualitySettings: the quality settings the game reads and sets (nothing is rendered).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static QualitySettings()
        {
            EngineLoop.Resetting += () =>
            {
                vSyncCount = 1;
                antiAliasing = 0;
            };
        }

        /// <summary>0 means frames are not tied to the display's refresh.</summary>
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        private static int level = 2;
    }
}
