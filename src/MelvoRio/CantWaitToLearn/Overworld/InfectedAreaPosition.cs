/*
 * Marks a world point as the centre of an infected area with a scalable radius.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    public class InfectedAreaPosition : MonoBehaviour
    {
        [SerializeField, Min(0)] protected float areaRadius;
        [SerializeField, Min(0)] protected float sizePercentage = 1;
        [SerializeField] protected bool isActive;

        public Vector3 Position => transform.position;

        /// <summary>
        /// Gives 0 when inactive. Otherwise it gives the scaled radius: areaRadius 4 at
        /// sizePercentage 0.5 gives 2.
        /// </summary>
        public float ActiveRadius => (Active ? areaRadius * sizePercentage : 0f);

        public float OriginalRadius { get => areaRadius; set => areaRadius = value; }

        public bool Active { get => isActive; set => isActive = value; }
    }
}
