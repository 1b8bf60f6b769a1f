/*
 * Runs a demo of LoaderView transitions. On start it recolors the sample view and shows then hides
 * the loader. Return reloads the active scene behind the loader, and Space plays a loading cycle
 * that recolors the view while it is covered. The isLoading flag, checked by Update and
 * PlayLoading, keeps a second cycle from starting. The Loader property lets another component
 * choose which LoaderView the next cycle uses.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using Cysharp.Threading.Tasks;


namespace Syvovo.ScreenTransition.Sample
{
    public class ScreenTransitionSampleController : MonoBehaviour
    {
        #region Protected Variables
        [SerializeField] protected ScreenTransitionSampleView sampleView;
        [SerializeField] protected LoaderView loaderView;

        protected bool isLoading = false;
        #endregion

        #region Public Properties
        public LoaderView Loader
        {
            get { return loaderView; }
            set { loaderView = value; }
        }
        #endregion

        #region Unity Life-cycle
        protected async UniTaskVoid Start()
        {
            // Splash loading view
            sampleView.AssignRandomColor();
            await loaderView.ShowAsync(true);
            await loaderView.HideAsync();
        }

        /// <summary>
        /// Unity starts this each frame without awaiting it, so isLoading, not the await, is what
        /// stops repeated keys from starting new loads.
        /// </summary>
        protected async UniTaskVoid Update()
        {
            if (isLoading)
                return;

            if (Input.GetKeyDown(KeyCode.Return))
            {
                string activeSceneName = SceneManager.GetActiveScene().name;
                await LoadScene(activeSceneName);
            }
            else if (Input.GetKeyDown(KeyCode.Space))
            {
                await PlayLoading();
            }
        }
        #endregion

        #region Public Methods
        public async UniTask PlayLoading()
        {
            if (isLoading)
                return;
            isLoading = true;

            try
            {
                // Show loading view
                await loaderView.ShowAsync();

                sampleView.AssignRandomColor();
                await UniTask.Delay(TimeSpan.FromSeconds(2));

                // Hide loading view
                await loaderView.HideAsync();
            }
            finally
            {
                isLoading = false;
            }
        }

        public async UniTask LoadScene(string name)
        {
            // This flag is never cleared here, so Update ignores keys from this point on.
            isLoading = true;

            // Show loading view
            await loaderView.ShowAsync();

            // Loads next scene
            await SceneManager.LoadSceneAsync(name);
        }
        #endregion
    }
}
