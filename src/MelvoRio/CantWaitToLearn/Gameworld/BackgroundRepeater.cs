/*
 * Builds a horizontal strip of copies around each background. For every background, it clones the
 * prefab tileAmount times under one of the parents and lays the clones out left and right of the
 * parent's centre, with each clone one background-width from the next. Backgrounds are given to
 * parents in turn: the first to parents[0], the next to parents[1], and back to parents[0] after
 * the last. Initialize must run first, because it allocates the array that TileBackground writes
 * into.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class BackgroundRepeater : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] backgroundsToTile;
    
        [SerializeField]
        private GameObject[] parents;

        [SerializeField]
        private int tileAmount = 4;

        /// <summary>
        /// Holds the clones from the most recent TileBackground call only; each call overwrites the
        /// same tileAmount slots.
        /// </summary>
        private GameObject[] tiledChildren;
    
        /// <summary>
        /// Index of the parent that receives the next background's clones; it wraps to 0 after the
        /// last entry, so parents must hold at least one element.
        /// </summary>
        private int parentIndex = 0;

        public void Initialize()
        {
            tiledChildren = new GameObject[tileAmount];

            foreach (var background in backgroundsToTile)
            {
                TileBackground(background);
            }
        }
    

        public void TileBackground(GameObject backgroundToTile)
        {
            int increamentLeft = 1;
            int increamentRight = 1;
        
            // For tiling to avoid sperated segment
            float gap = 0;
        
            for (int i = 0; i < tileAmount; i++)
            {
                // The prefab must carry both an AspectRatioFitter and a RectTransform, because the
                // next lines read them without null checks.
                tiledChildren[i] = Instantiate(backgroundToTile, backgroundToTile.transform.position, Quaternion.identity);
                tiledChildren[i].transform.SetParent(parents[parentIndex].transform, false);
            
                // Disabling AspectRatioFitter for easy translate
                tiledChildren[i].GetComponent<AspectRatioFitter>().enabled = false;
            
                RectTransform backgroundRect = backgroundToTile.GetComponent<RectTransform>();
                RectTransform tileRect = tiledChildren[i].GetComponent<RectTransform>();

                tileRect.anchorMin = new Vector2(0.5f, 0.5f);
                tileRect.anchorMax = new Vector2(0.5f, 0.5f);

                tileRect.sizeDelta = new Vector2(backgroundRect.rect.width + gap, backgroundRect.rect.height);

                // Horizontal Left and right vis Anchored position 
            
                // Left Side
                if (i + 1 <= tileAmount * 0.5f)
                {
                    // The first half of the indices go left and the rest go right. With tileAmount
                    // 4, i=0 and i=1 sit at -1 and -2 widths, and i=2 and i=3 sit at +1 and +2
                    // widths. With 5, the right side gets three clones.
                    tileRect.anchoredPosition = new Vector3(tileRect.sizeDelta.x * -1, 0, 0) * increamentLeft;
                    increamentLeft++;
                }

                // Right Side
                else
                {
                    tileRect.anchoredPosition = new Vector3(backgroundRect.rect.width, 0, 0) * increamentRight;
                    increamentRight++;
                }

                // Forces the world z to 100 after the anchored layout, keeping x and y.
                tiledChildren[i].transform.position = new Vector3(tiledChildren[i].transform.position.x + gap,
                    tiledChildren[i].transform.position.y, 100);
            }

            // Advances parentIndex round-robin so that consecutive backgrounds land under
            // different parents.
            if (parentIndex >= parents.Length - 1)
            {
                parentIndex = 0;
                return;
            }

            parentIndex++;
        }

    }
}
