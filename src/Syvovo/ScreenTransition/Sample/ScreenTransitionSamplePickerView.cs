/*
 * Builds one button per configured LoaderView by cloning a hidden template next to it, labelled
 * Loader #0, #1 and so on. A click makes that loader the scene's ScreenTransitionSampleController
 * Loader and plays a loading cycle. isPlayingLoader stops further clicks from swapping the loader
 * until that cycle ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Cysharp.Threading.Tasks;


namespace Syvovo.ScreenTransition.Sample
{
    public class ScreenTransitionSamplePickerView : MonoBehaviour
    {
        #region Protected Variables
        [SerializeField] protected List<LoaderView> loaders;
        [SerializeField] protected Button loaderButtonTemplate;

        protected ScreenTransitionSampleController sampleController;

        private bool isPlayingLoader;
        #endregion

        #region Unity Life-cycle
        protected void Start()
        {
            sampleController = FindObjectOfType<ScreenTransitionSampleController>();

            // The template stays hidden so that only its clones show.
            loaderButtonTemplate.gameObject.SetActive(false);
            for (int i = 0; i < loaders.Count; i++)
                AddLoader(loaders[i], $"Loader #{i}");
        }
        #endregion

        #region Public Methods
        public void AddLoader(LoaderView loader, string name)
        {
            // Passing false keeps the template's local layout values instead of its world
            // position.
            Button loaderButton = Instantiate(loaderButtonTemplate, loaderButtonTemplate.transform.parent, false);
            loaderButton.GetComponentInChildren<TextMeshProUGUI>(true).text = name;
            loaderButton.onClick.AddListener(() => PlayLoaderAsync(loader).Forget());
            loaderButton.gameObject.SetActive(true);
        }
        #endregion

        #region Helper Methods
        private async UniTask PlayLoaderAsync(LoaderView loader)
        {
            // A loading started here keeps its own view until it ends.
            if (isPlayingLoader)
                return;

            sampleController.Loader = loader;

            isPlayingLoader = true;
            try
            {
                // PlayLoading returns at once when the controller is already loading, for example
                // from the Space key, and the flag then clears straight away.
                await sampleController.PlayLoading();
            }
            finally
            {
                isPlayingLoader = false;
            }
        }
        #endregion
    }
}
