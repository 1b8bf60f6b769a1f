/*
 * Lays out a row of single-character answer slots cloned from a prefab and writes strings into
 * them one character per slot. Init replaces the slots, hides the prefab and can shift the group
 * horizontally after a layout rebuild. Every other method that touches slots reads the array Init
 * created, so Init must run first.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.View
{
    public class SingleDigitAnswerSlotGroup : MonoBehaviour
    {
        [SerializeField] private SingleDigitAnswerSlot slotPrefab;

        [SerializeField] private bool repositionOnNewSize = true;

        /// <summary>
        /// Null until Init runs; replaced wholesale on each Init.
        /// </summary>
        private SingleDigitAnswerSlot[] slots;
        public SingleDigitAnswerSlot[] Slots => slots;

        /// <summary>
        /// Creates numberOfSlots fresh slots each call. Slots from an earlier call are deactivated,
        /// not destroyed.
        /// </summary>
        public void Init(int numberOfSlots)
        {
            if (slots != null)
            {
                foreach (SingleDigitAnswerSlot oldSlot in slots)
                {
                    oldSlot.gameObject.SetActive(false);
                }
            }

            slots = new SingleDigitAnswerSlot[numberOfSlots];

            for (int slotIndex = 0; slotIndex < numberOfSlots; slotIndex++)
            {
                // Each slot is a fresh clone parented to this object; it is activated because the
                // prefab is inactive after any earlier Init.
                SingleDigitAnswerSlot instance = Instantiate(slotPrefab, transform);
                instance.gameObject.SetActive(true);

                // Set starts a shrink tween and Reset then kills it and zeroes the scale, so a new
                // slot starts with its label hidden and no tween running.
                instance.Set("");
                instance.Reset();
                slots[slotIndex] = instance;
            }

            // The template is hidden after cloning, which is why each clone is activated
            // explicitly.
            slotPrefab.gameObject.SetActive(false);

            if (repositionOnNewSize)
            {
                GridLayoutGroup gridLayoutGroup = GetComponent<GridLayoutGroup>();
                // Width of one cell plus the grid's left and right padding.
                float width = gridLayoutGroup.cellSize.x + gridLayoutGroup.padding.left + gridLayoutGroup.padding.right;

                // Rebuild now so the RectTransform width read next is up to date.
                LayoutRebuilder.ForceRebuildLayoutImmediate(gridLayoutGroup.GetComponent<RectTransform>());
                // Shifts x right by half of (rect width minus one-cell width), e.g. 340 and 120
                // give a shift of 110.
                transform.localPosition = new Vector3(transform.localPosition.x + (transform.GetComponent<RectTransform>().rect.width - width) * 0.5f, transform.localPosition.y, transform.localPosition.z);
            }
        }

        /// <summary>
        /// Writes character i into slot i; slots past the string's end are cleared and characters
        /// past the slot count are dropped, e.g. "42" into 3 slots gives 4, 2 and empty.
        /// </summary>
        public void Set(string numberInTextFormat)
        {
            int numberLength = numberInTextFormat.Length;

            for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++)
            {
                slots[slotIndex].Set(slotIndex < numberLength ? numberInTextFormat.Substring(slotIndex, 1) : "");
            }
        }

        public void SetColor(Color color)
        {
            foreach (SingleDigitAnswerSlot slot in slots)
            {
                slot.UpdateColor(color);
            }
        }

        /// <summary>
        /// Reparents any object under this group and sets whether it is active.
        /// </summary>
        public void AddItemToGroup(GameObject item, bool isActive)
        {
            item.transform.SetParent(transform);
            item.gameObject.SetActive(isActive);
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// World positions of the slots, in slot order.
        /// </summary>
        public List<Vector3> GetPositionOfSlots()
        {
            return slots.Select(x => x.transform.position).ToList();
        }

        /// <summary>
        /// Setting each slot empty plays that slot's shrink animation.
        /// </summary>
        public void Clear()
        {
            foreach (SingleDigitAnswerSlot slot in slots)
            {
                slot.Set("");
            }
        }

        /// <summary>
        /// Disables the group's own Image and tints each slot with its focus-lost color.
        /// </summary>
        public void LoseFocus()
        {
            GetComponent<Image>().enabled = false;

            foreach (SingleDigitAnswerSlot slot in slots)
            {
                slot.LoseFocus();
            }
        }

        /// <summary>
        /// GetWorldCorners fills the corners clockwise from bottom-left, so index 3 is the
        /// bottom-right corner in world space.
        /// </summary>
        public Vector3 GetBottomRightCorner()
        {
            var x = new Vector3[4];
            GetComponent<RectTransform>().GetWorldCorners(x);
            return x[3];
        }
    }
}
