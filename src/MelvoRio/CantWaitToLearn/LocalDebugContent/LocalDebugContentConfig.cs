/*
 * Decides whether local debug content is used and where that content lives on disk.
 */
using System.IO;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Utils;

namespace MelvoRio.CantWaitToLearn.LocalDebugContent
{

    public class LocalDebugContentConfig
    {
        /// <summary>
        /// The "../" is resolved against Application.dataPath, so the folder sits beside the data
        /// folder, not inside it.
        /// </summary>
        public static string LocalDebugContentPath => Path.GetFullPath(Path.Combine(Application.dataPath, "../CwtlData/LocalDebugContent"));
        public bool IsEnabled { get; }

        public LocalDebugContentConfig()
        {
            IsEnabled = ApplicationUtils.IsEditorOrSimulator && PlayerPrefsUtils.GetBool(PlayerPrefBools.IsDebugLocalContentActivated);
        }
    }

}
