/*
 * Each late frame, copies an injected target's rotation onto this object, then spins it about its
 * own up axis by the Z euler angle it had in Awake. This keeps it facing the same way as the
 * target while still carrying its starting twist.
 */
using Polyglot;
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public class BillboardBehaviour : MonoBehaviour
    {
        [Inject]
        [SerializeField]
        protected Transform billboardTarget;

        protected Transform thisTransform;
        protected Vector3 initialEulerAngles;

        protected void Awake()
        {
            thisTransform = transform;
            initialEulerAngles = thisTransform.eulerAngles;
        }

        protected void LateUpdate()
        {
            if (billboardTarget == null) return;
            thisTransform.rotation = billboardTarget.rotation;
            thisTransform.Rotate(Vector3.up * initialEulerAngles.z);
        }
    }
}
