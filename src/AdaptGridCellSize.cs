/*
 * Picks one of three square cell sizes for the parent GridLayoutGroup based on how many children
 * it holds, then marks the grid's layout for rebuild. Start does this only when the grid's own
 * parent has exactly one child.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdaptGridCellSize : MonoBehaviour
{
    private GridLayoutGroup grid;
    private float largeCellsize = 180;
    private float regularCellsize = 140;
    private float smallCellsize = 120;

    private void Start()
    {
        if (transform.parent.GetComponent<GridLayoutGroup>() != null) 
        {
            grid = transform.parent.GetComponent<GridLayoutGroup>();

            if (grid.transform.parent.childCount == 1) 
            {
                ResizeCells();
            }
        }
    }

    public void ResizeCells() 
    {
        // One child is left out of the count, since this object is itself a child of the grid. For
        // example, with constraintCount 3, up to 6 counted children gives 180, 7 to 9 gives 140,
        // and 10 or more gives 120.
        if (grid.transform.childCount - 1 <= grid.constraintCount * 2)
        {
            grid.cellSize = new Vector3(largeCellsize, largeCellsize, 0);
        }
        else if (grid.transform.childCount - 1 > grid.constraintCount * 3)
        {
            grid.cellSize = new Vector3(smallCellsize, smallCellsize, 0);
        }
        else 
        {
           grid.cellSize = new Vector3(regularCellsize, regularCellsize, 0);
        }

        LayoutRebuilder.MarkLayoutForRebuild(grid.transform.GetComponent<RectTransform>());
    }
}
