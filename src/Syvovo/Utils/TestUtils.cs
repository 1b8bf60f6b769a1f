using System.Collections;

namespace Syvovo.Utils
{
    public class TestUtils
    {
        /// <summary>
        /// Execute all the logic inside an enumerator to be executed immediately.
        /// ATTENTION: 'yield return new WaitFor...' calls are ignored by this method
        /// </summary>
        /// <param name="enumeratorToExecute">Enumerator function to be executed</param>
        public static void ExecuteEnumerator(IEnumerator enumeratorToExecute)
        {
            // Runs the enumerator to completion in one call, with no frames waited between steps.
            while (enumeratorToExecute.MoveNext())
            {
                object yieldedObject = enumeratorToExecute.Current;
                // Nested enumerators are run depth-first in place, so child coroutines finish
                // before the parent continues; any other yielded object is dropped.
                if (yieldedObject is IEnumerator)
                {
                    ExecuteEnumerator(yieldedObject as IEnumerator);
                }
            }
        }
    }
}
