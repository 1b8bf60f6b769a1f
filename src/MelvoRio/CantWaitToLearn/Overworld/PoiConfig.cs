/*
 * Serializable POI entry pairing a POI id with its type and the id of the plot it is assigned to.
 */
using System;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [Serializable]
    public class PoiConfig
    {
        public class PoiTypeReference
        {
            public string PoiType;
        }
        
        public string PoiId;
        public PoiTypeReference PoiType;
        public string AssignedPlotId;
    }
}
