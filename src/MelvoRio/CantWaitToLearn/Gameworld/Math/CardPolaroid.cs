using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math.Upgrade
{
    /// <summary>
    /// The keepsake card of a finished major upgrade: a picture of the building at that stage,
    /// looked up by the card data's name (the major upgrade id).
    /// </summary>
    public class CardPolaroid : CardBase
    {
        [SerializeField] private Image image = default;

        [Inject] private MajorUpgradesImageProvider majorUpgradesImageProvider;

        /// <summary>
        /// Async void: the picture appears once the provider has loaded it.
        /// </summary>
        public override async void SetData(CardRewardData data)
        {
            base.SetData(data);

            image.sprite = await majorUpgradesImageProvider.GetItemImage(data.name);
            image.preserveAspect = true;
        }
    }
}
