/*
 * Marks a building's section in a layout: it stores the building passed to Populate and reports
 * that building's id and the marker's vertical anchored position. GetName needs Populate to have
 * run first.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;

namespace MelvoRio.CantWaitToLearn.TeacherScreen
{
    public class BuildingSeparator : MonoBehaviour
    {
        private Building buildingData;
        public Building BuildingData => buildingData;

        public void Populate (Building buildingData)
        {
            this.buildingData = buildingData;
        }

        public float GetRelativePosition ()
        {
            return GetComponent<RectTransform>().anchoredPosition.y;
        }

        public string GetName ()
        {
            return buildingData.BuildingId;
        }
    }
}
