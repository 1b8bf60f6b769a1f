/*
 * Sets up one building's segment on screen from its building config. After the base segment setup
 * it hides every minor upgrade slot, then either shows a fallback major upgrade image built from
 * the player's grade when the building has no major upgrades, or loads the current major upgrade's
 * image, places its animal and character, and, for unlocked buildings, lays out and fills its
 * minor upgrade slots. Lock state is shown by tinting the major upgrade object, the animal and the
 * character, and any non-white tint also swaps in fontMaterial. Sprites are loaded asynchronously
 * from image providers, and Initialize awaits each load in turn.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Grades;
using Zenject;

using MelvoRio.CantWaitToLearn.Upgrades;

namespace MelvoRio.CantWaitToLearn.Gameworld.Math
{
    public class GameworldBuildingView : GameworldSegmentView
    {
        /// <summary>
        /// Slots are filled by index in SetMinorUpgradePropertiesInBuilding, so the list needs at
        /// least as many entries as the current major upgrade has minor upgrades; GameworldMathView
        /// finds entries by name, which that method sets to the minor upgrade id.
        /// </summary>
        [SerializeField]
        public List<GameObject> minorUpgradesInBuilding;

        [SerializeField]
        GameObject majorUpgradeObject;

        [SerializeField]
        ParticleSystem unlockMinorUpgradeParticleSystem;

        [Inject]
        protected MinorUpgradesImageProvider minorUpgradesImageProvider;

        /// <summary>
        /// Exposed so GameworldMathView can move this particle system onto a newly revealed minor
        /// upgrade and play it there.
        /// </summary>
        public ParticleSystem UnlockMinorUpgradeParticleSystem {
            get {
                return unlockMinorUpgradeParticleSystem;
            }
        }

        [Inject]
        UpgradeInfoProvider upgradeInfoProvider;

        public override async UniTask Initialize(int buildingIndex, Building buildingConfig)
        {
            await base.Initialize(buildingIndex, buildingConfig);

            // Every slot starts hidden here; GameworldMathView later shows each one according to
            // its unlock state.
            foreach(var minorGO in minorUpgradesInBuilding)
            {
                minorGO.SetActive(false);
            }

            if(buildingConfig.MajorUpgrades.Count == 0)
            {
                // Builds the image id from the player's grade number, e.g. PlayerGrade 2 gives
                // "majorupgrade-g2-b1-mau1", and returns early, so characters and minor upgrades
                // are not set for such a building.
                var majorUpgradeId = string.Format("majorupgrade-g{0}-b1-mau1", userService.Progress.PlayerGrade.Value);
                await SetMajorUpgradeSprite(majorUpgradeId);
                return;                
            }
                    
            var currentMajorUpgrade = upgradeInfoProvider.GetCurrentMajorUpgrade(buildingConfig); 
        
            // major upgrade image
            await SetMajorUpgradeSprite(currentMajorUpgrade.ImageReference);

            // Set Characters
            await SetCharacters(currentMajorUpgrade);

            // Minor upgrades
            if(!buildingConfig.IsLocked)
            {
                // Only unlocked buildings get their slots sized, placed and given sprites; a
                // locked building keeps the prefab layout with all slots hidden.
                await SetMinorUpgradePropertiesInBuilding(currentMajorUpgrade);
            }
        }

        public override void SetUnlocked(bool isUnlocked)
        {
            // A white tint for the unlocked state also clears the image material in SetColor.
            SetColor(isUnlocked ? Color.white : lockedColor, majorUpgradeObject);
        }

        public override void SetUnlockable(bool isUnlockable)
        {
            // Passing false changes nothing, so whatever tint SetUnlocked applied before stays in
            // place.
            if (isUnlockable)
            {
                SetColor(unlockableColor, majorUpgradeObject);
            }
        }

        protected override void SetColor(Color color, GameObject gameObject)
        {
            base.SetColor(color, gameObject);

            // Pure white sets the material to null, which restores the Image default; any other
            // tint applies fontMaterial to the animal and character images.
            var material = color == Color.white ? null : fontMaterial;

            // These checks use Unity's object truthiness, so unassigned or destroyed animal and
            // character objects are skipped.
            if (animal)
            {
                animal.GetComponent<Image>().color = color;
                animal.GetComponent<Image>().material = material;
            }

            if (character)
            {
                character.GetComponent<Image>().color = color;
                character.GetComponent<Image>().material = material;
            }
        }

        /// <summary>
        /// Each figure present in the config is activated and given its size, Euler rotation in
        /// degrees and local position; Rotation and Position need at least three entries each. A
        /// figure that is absent from the config is not deactivated here.
        /// </summary>
        protected async UniTask SetCharacters(MajorUpgrade currentMajorUpgrade)
        {
            // Animal
            if(currentMajorUpgrade.Animal != null)
            {
                animal.SetActive(true);
                var animalRectTransform = animal.GetComponent<RectTransform>();
                SetRectWidth(animalRectTransform, currentMajorUpgrade.Animal.SizeWidth);
                SetRectHeight(animalRectTransform, currentMajorUpgrade.Animal.SizeHeight);
                animalRectTransform.localRotation = Quaternion.Euler(currentMajorUpgrade.Animal.Rotation[0], currentMajorUpgrade.Animal.Rotation[1], currentMajorUpgrade.Animal.Rotation[2]);
                animalRectTransform.localPosition = new Vector3(currentMajorUpgrade.Animal.Position[0], currentMajorUpgrade.Animal.Position[1], currentMajorUpgrade.Animal.Position[2]);
                animal.name = currentMajorUpgrade.Animal.CharacterId;
                var animalImage = animal.GetComponent<Image>();
                var characterSprite = await charactersImageProvider.GetItemImage(currentMajorUpgrade.Animal.ImageReference);
                animalImage.sprite = characterSprite;
            }

            // Character
            if(currentMajorUpgrade.Character != null)
            {
                character.SetActive(true);
                var characterRectTransform = character.GetComponent<RectTransform>();
                SetRectWidth(characterRectTransform, currentMajorUpgrade.Character.SizeWidth);
                SetRectHeight(characterRectTransform, currentMajorUpgrade.Character.SizeHeight);
                characterRectTransform.localRotation = Quaternion.Euler(currentMajorUpgrade.Character.Rotation[0], currentMajorUpgrade.Character.Rotation[1], currentMajorUpgrade.Character.Rotation[2]);

                characterRectTransform.localPosition = new Vector3(currentMajorUpgrade.Character.Position[0], currentMajorUpgrade.Character.Position[1], currentMajorUpgrade.Character.Position[2]);
                character.name = currentMajorUpgrade.Character.CharacterId;
                var characterImage = character.GetComponent<Image>();
                var characterSprite = await charactersImageProvider.GetItemImage(currentMajorUpgrade.Character.ImageReference);
                characterImage.sprite = characterSprite;
            }
        }

        public async UniTask SetMajorUpgradeSprite(string imageId) 
        {
            // Replaces only the sprite on the major upgrade object; GameworldMathView's
            // SwapBuilding calls this too, outside initialization.
            var sprite = await majorUpgradesImageProvider.GetItemImage(imageId);
            majorUpgradeObject.GetComponent<Image>().sprite = sprite;
        }

        public async UniTask SetMinorUpgradePropertiesInBuilding(MajorUpgrade majorUpgrade) 
        {
            // Minor upgrade i is placed in slot i, and the loop runs over the config's count
            // rather than the slot count.
            for(int i = 0; i < majorUpgrade.MinorUpgrades.Count; i++)
            {
                var miu = majorUpgrade.MinorUpgrades[i];
                Debug.Log($"[{GetType().Name}] currentMajorUpgrade.MinorUpgrades[{i}]:{miu.MinorUpgradeId}");
                var rt = minorUpgradesInBuilding[i].GetComponent<RectTransform>();
                SetRectWidth(rt, miu.SizeWidth);
                SetRectHeight(rt, miu.SizeHeight);
                // Rotation and position are applied only when their lists are non-null and
                // non-empty, so a slot without them keeps its prefab transform; a non-empty list
                // still needs three values.
                if(miu.Rotation?.Count > 0)
                {
                    rt.localRotation = Quaternion.Euler(miu.Rotation[0], miu.Rotation[1], miu.Rotation[2]);
                }
                if(miu.Position?.Count > 0)
                {
                    rt.localPosition = new Vector3(miu.Position[0], miu.Position[1], miu.Position[2]);
                }
                var img = minorUpgradesInBuilding[i].GetComponent<Image>();
                var sprite = await minorUpgradesImageProvider.GetItemImage(miu.MinorUpgradeId);
                img.sprite = sprite;
                // Naming the slot after its minor upgrade id is what lets GameworldMathView find
                // it by name.
                minorUpgradesInBuilding[i].name = miu.MinorUpgradeId;
            }
            await UniTask.CompletedTask;
        }
    }
}
