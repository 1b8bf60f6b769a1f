using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    /// <summary>
    /// A minor upgrade option in the math world; graphicGO holds the upgrade's picture and is
    /// what moves onto the building once the option is picked.
    /// </summary>
    public class MinorUpgradeButton : MonoBehaviour
    {
        public GameObject graphicGO;
        [SerializeField] private Image image;

        [Inject] private MinorUpgradesImageProvider minorUpgradesImageProvider;

        /// <summary>
        /// Async void: the picture appears once the provider has loaded it; an unknown id leaves
        /// no sprite.
        /// </summary>
        public async void ProvideSprite(string minorUpgradeId)
        {
            image.sprite = await minorUpgradesImageProvider.GetItemImage(minorUpgradeId);
            image.preserveAspect = true;
        }
    }
}
