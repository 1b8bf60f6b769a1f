/*
 * Builds and updates the grid game's screen. It sizes a GridLayoutGroup for a square grid, clones
 * one cell view per grid entry with an "a op b" label, and shows the target number. Clicked cells
 * are reported to the controller as a row and column pair. The cell views are kept in a jagged
 * array matching the data grid, which is used to mark answers, find winning cells and destroy
 * everything on reset.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.Shared.View;
using MelvoRio.CantWaitToLearn.Utils;

using TMPro;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class InARowInteractionView : BaseInteractionView
    {
        public ISubject<Pair<int>> SubmittedAnswerRx = new Subject<Pair<int>>();
        
        [SerializeField] private EquationsGridCellView equationsGridCellPrefab;
        [SerializeField] private TMP_Text correctAnswer;

        private EquationsGridCellView[][] gridCellViews;

        /// <summary>
        /// The controller must have generated the grid and objective before this runs.
        /// </summary>
        public async Task Init(InARowInteractionData data, EquationOperator equationOperator)
        {
            // The layout group sits on the template's parent, which is also where the clones are
            // placed.
            GridLayoutGroup gridLayoutGroup = equationsGridCellPrefab.GetComponentInParent<GridLayoutGroup>();
            gridLayoutGroup.enabled = true;
            
            // Set constraint count in gridLayoutGroup prefab
            gridLayoutGroup.constraintCount = data.GridCells.Length;
            
            //Calculate cell size with number of grid, this is a specific view that uses GridLayout and is a square matrix.
            //The GridLayout is a bit weird, it needs a trigger to resize/recalculate
            gridLayoutGroup.cellSize = new Vector2(
                (gridLayoutGroup.transform as RectTransform).sizeDelta.x / data.ColumnCount, 
                (gridLayoutGroup.transform as RectTransform).sizeDelta.y / data.ColumnCount
            );

            // The cell size set above is the container's sizeDelta divided by ColumnCount, so a
            // 600 by 600 container with 3 columns gives 200 by 200 cells. The array below mirrors
            // the data grid as [row][column].
            gridCellViews = new EquationsGridCellView[data.ColumnCount][];
            
            //Generate all cells in the view
            for (int i = 0; i < data.GridCells.Length; i++)
            {
                // A for loop's variable is shared by every closure created in it, so row and
                // column are copied into locals for each click handler.
                int rowIndex = i;
                
                EquationsGridCellData[] equationCellRow = data.GridCells[i];
                gridCellViews[i] = new EquationsGridCellView[data.GridCells.Length];
                
                for (int j = 0; j < equationCellRow.Length; j++)
                {
                    int columnIndex = j;
                    
                    //Cache data
                    EquationsGridCellData gridCell = equationCellRow[j];

                    var cellView = Instantiate(equationsGridCellPrefab, equationsGridCellPrefab.transform.parent);
                    gridCellViews[i][j] = cellView;
                    // The label shows the two operands around the colourised operator symbol.
                    cellView.Init(
                        $"{gridCell.Equation.Numbers[0]} {MathHelper.GetOperatorInTextForm(equationOperator).ColorizeAsMathOperator()} {gridCell.Equation.Numbers[1]}"
                    );
            
                    // The subscription is tied to the cell view, so destroying the view in Reset
                    // also ends the subscription.
                    cellView.OnClickAsObservable().Subscribe(_ =>
                    {
                        //Give reference to current button
                        lastClickedButton = cellView.GetComponent<ButtonPosNegFeedback>();
                        
                        SubmittedAnswerRx.OnNext(new Pair<int>(rowIndex, columnIndex));
                        // The cell is made non-interactive right after reporting, so the same cell
                        // cannot be submitted twice.
                        lastClickedButton.SetNonInteractive();
                    }).AddTo(cellView);
                }   
            }

            correctAnswer.text = data.Objective.ToString();
            
            // The template is hidden only after cloning, because clones of an inactive template
            // would start inactive.
            equationsGridCellPrefab.gameObject.SetActive(false);
        }

        public void UpdateGridAfterAnswer(Pair<int> cellId, bool isCorrect)
        {
            // Previous is the row and Current is the column, matching the controller's GridCells
            // indexing.
            gridCellViews[cellId.Previous][cellId.Current].SetState(isCorrect);
        }

        public void UpdateWithNewObjective(int objective)
        {
            correctAnswer.text = objective.ToString();
        }

        /// <summary>
        /// Destroys every cell view, which Unity removes at the end of the frame. The template is
        /// shown again so the next Init clones active cells.
        /// </summary>
        public void Reset()
        {
            foreach (EquationsGridCellView gridCellView in gridCellViews.SelectMany(x => x))
            {
                Destroy(gridCellView.gameObject);
            }
            
            equationsGridCellPrefab.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Returns the array itself rather than a copy, so the caller reads the live cell views.
        /// </summary>
        public EquationsGridCellView[][] GetgridCellViews()
        {
            return gridCellViews;
        }
    }
}
