/*
 * Base for components that call TriggerActivation to raise OnActivation. The event fires only when
 * it has listeners assigned persistently in the inspector, so listeners added only from code are
 * skipped.
 */
using UnityEngine;
using UnityEngine.Events;

using Debug = UnityEngine.Debug;

namespace Syvovo.InputUtils
{
    public class AbstractPatternActivator : MonoBehaviour
    {
        #region Events
        public UnityEvent OnActivation;
        #endregion

        #region Protected Methods
        protected virtual void TriggerActivation()
        {
            if (OnActivation != null && OnActivation.GetPersistentEventCount() > 0)
                OnActivation.Invoke();
        }
        #endregion
    }
}
