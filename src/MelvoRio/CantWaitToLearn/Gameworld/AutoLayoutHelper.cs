/*
 * Measures where a layout group would place a given number of cards. It hides the surplus leading
 * children and forces an immediate layout pass. It then returns the world position and sizeDelta
 * of each child still active, in child order.
 */
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public static class AutoLayoutHelper
    {
        public static List<CardPosAndSizeData> GetCardsPosAndSize(RectTransform layoutRectTransform, int numCards)
        {
            bool wasActive = layoutRectTransform.gameObject.activeInHierarchy;
            List<CardPosAndSizeData> cardsPosAndSize = new List<CardPosAndSizeData>();
            // Children before this index are hidden. For example, 5 children and numCards 3 give
            // 2, so children 2 to 4 are measured. A negative result leaves every child active, and
            // hidden children stay hidden afterwards.
            int numEvents = (layoutRectTransform.childCount - numCards);
            int eIdx = 0;
            foreach (Transform trans in layoutRectTransform)
            {
                trans.gameObject.SetActive(eIdx >= numEvents);
                eIdx++;
            }
            // Activating the layout object lets its children count as active in the hierarchy for
            // the rebuild, even when the layout was switched off.
            layoutRectTransform.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRectTransform);
            foreach (Transform trans in layoutRectTransform)
            {
                if (trans.gameObject.activeInHierarchy)
                {
                    CardPosAndSizeData cardPosAndSize = new CardPosAndSizeData(trans.position, trans.GetComponent<RectTransform>().sizeDelta);
                    cardsPosAndSize.Add(cardPosAndSize);
                }
            }
            layoutRectTransform.gameObject.SetActive(wasActive);

            return cardsPosAndSize;
        }
    }

    public class CardPosAndSizeData
    {
        public Vector3 position;
        public Vector2 size;
        public CardPosAndSizeData(Vector3 position, Vector2 size)
        {
            this.position = position;
            this.size = size;
        }
    }
}
