/*
 * Extension methods that return the requested component from an object, adding one only when none
 * is found. The Component overload forwards to the GameObject one.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Utils
{
    public static class ComponentUtils
    {
        public static T GetOrAddComponent<T>(this Component target) where T : Component
        {
            return target.gameObject.GetOrAddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this GameObject target) where T : Component
        {
            T component = target.GetComponent<T>();

            if (component == null)
            {
                component = target.AddComponent<T>();
            }

            return component;
        }
    }
}
