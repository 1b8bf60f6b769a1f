/*
 * A building segment in the reading gameworld that shows its major upgrade stages as images and an
 * optional character, laid out from config. Initialize counts the unlocked major upgrades, then
 * pairs each upgrade that has an image reference with a serialized object, loading its sprite and
 * placing it. SetUnlocked uses that count to decide which stages appear white and which use the
 * locked colour. SetUnlockable tints every stage and the character.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Grades;
using MelvoRio.CantWaitToLearn.Upgrades;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Gameworld.Reading
{
    public class GameworldStoryView : GameworldSegmentView
    {
        [SerializeField] public List<GameObject> majorUpgradeObjects;
        [SerializeField] private ParticleSystem unlockMajorUpgradeParticleSystem;

        /// <summary>
        /// Set in Initialize and read by SetUnlocked, so Initialize must run first.
        /// </summary>
        private int numberOfUnlockedBuildingStages;

        [Inject] private UpgradeInfoProvider upgradeInfoProvider;

        public ParticleSystem UnlockMajorUpgradeParticleSystem => unlockMajorUpgradeParticleSystem;

        public override async UniTask Initialize(int buildingIndex, Building buildingConfig)
        {
            numberOfUnlockedBuildingStages = upgradeInfoProvider.GetUnlockedMajorUpgradesForBuilding(buildingConfig).Count();
            await base.Initialize(buildingIndex, buildingConfig);
            
            // With no major upgrades, the method returns early, which also skips the character,
            // since the character is read from MajorUpgrades[0].
            if (buildingConfig.MajorUpgrades.Count == 0)
            {
                await UniTask.CompletedTask;
                return;
            }

            var majorUpgrades = buildingConfig.MajorUpgrades.Where(mau => mau.ImageReference != null);

            // Zip stops at the shorter sequence. Upgrades without an image reference are skipped
            // before pairing, so the upgrade objects match by position among those that have
            // images. For example, 4 upgrades with images and 3 objects show 3.
            foreach((var majorUpgrade, var majorUpgradeObject) in majorUpgrades.Zip(majorUpgradeObjects, (a, b) => (a: a, b: b)))
            {
                string imageReference = majorUpgrade.ImageReference;
                Sprite sprite = await majorUpgradesImageProvider.GetItemImage(imageReference);
                majorUpgradeObject.GetComponent<Image>().sprite = sprite;
                PositionAndSizeMajorUpgrade(majorUpgradeObject, majorUpgrade);
                majorUpgradeObject.SetActive(true);
            }

            await SetCharacter(buildingConfig.MajorUpgrades[0].Character);
        }

        private void PositionAndSizeMajorUpgrade(GameObject majorUpgradeObject, MajorUpgrade majorUpgradeData)
        {
            RectTransform majorUpgradeRectTransform = majorUpgradeObject.GetComponent<RectTransform>();
            SetRectWidth(majorUpgradeRectTransform, majorUpgradeData.SizeWidth);
            SetRectHeight(majorUpgradeRectTransform, majorUpgradeData.SizeHeight);
            // Rotation and position are applied only when their lists are non-empty, and a
            // non-empty list must hold at least three values.
            if(majorUpgradeData.Rotation?.Count > 0)
            {
                majorUpgradeRectTransform.localRotation = Quaternion.Euler(majorUpgradeData.Rotation[0], majorUpgradeData.Rotation[1], majorUpgradeData.Rotation[2]);
            }
            if(majorUpgradeData.Position?.Count > 0)
            {
                majorUpgradeRectTransform.localPosition = new Vector3(majorUpgradeData.Position[0], majorUpgradeData.Position[1], majorUpgradeData.Position[2]);
            }
        }

        private async UniTask SetCharacter(Grades.Character characterData)
        {
            // A null character leaves the character object exactly as it was.
            if (characterData != null)
            {
                character.SetActive(true);
                RectTransform characterRectTransform = character.GetComponent<RectTransform>();
                SetRectWidth(characterRectTransform, characterData.SizeWidth);
                SetRectHeight(characterRectTransform, characterData.SizeHeight);

                // Unlike the major upgrades, the character's rotation and position lists are read
                // without a check, so each must hold three values.
                characterRectTransform.localRotation = Quaternion.Euler(characterData.Rotation[0], characterData.Rotation[1], characterData.Rotation[2]);
                characterRectTransform.localPosition = new Vector3(characterData.Position[0], characterData.Position[1], characterData.Position[2]);

                character.name = characterData.CharacterId;
                Image characterImage = character.GetComponent<Image>();
                Sprite characterSprite = await charactersImageProvider.GetItemImage(characterData.ImageReference);
                characterImage.sprite = characterSprite;
            }
        }

        public override void SetUnlocked(bool isUnlocked)
        {
            // With 3 unlocked major upgrades this is 2, so objects 0 and 1 turn white and objects
            // 2 and above take the locked colour.
            int nrUnlockedStages = this.numberOfUnlockedBuildingStages - 1;
            for (int i = 0; i < majorUpgradeObjects.Count; i++)
            {
                GameObject majorUpgrade = majorUpgradeObjects[i];

                //set to white if unlocked and not the final upgrade; otherwise set to locked color
                if (isUnlocked && i < nrUnlockedStages)
                {
                    SetColor(UnityEngine.Color.white, majorUpgrade);
                }
                else
                {
                    SetColor(lockedColor, majorUpgrade);
                }
            }

            SetColorCharacter(isUnlocked ? UnityEngine.Color.white : lockedColor);
        }

        /// <summary>
        /// Passing false leaves the current colours untouched.
        /// </summary>
        public override void SetUnlockable(bool isUnlockable)
        {
            if (isUnlockable)
            {
                foreach (var majorUpgrade in majorUpgradeObjects)
                {
                    SetColor(unlockableColor, majorUpgrade);
                }
                SetColorCharacter(unlockableColor);
            }
        }

        private void SetColorCharacter(Color color)
        {
            // When white color (reset color), clear the material
            Material material = color == Color.white ? null : fontMaterial;

            character.GetComponent<Image>().color = color;
            character.GetComponent<Image>().material = material;
        }
    }
}
