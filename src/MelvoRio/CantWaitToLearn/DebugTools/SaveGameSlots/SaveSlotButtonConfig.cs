#if DEBUG || DEVELOPMENT_BUILD
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.DebugTools.SaveGameSlots
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class SaveSlotButtonConfig
    {
        public Button button;
        public int slotNumber;
    }

    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class LoadSlotButtonConfig
    {
        public Button button;
        public int slotNumber;
    }
}
#endif
