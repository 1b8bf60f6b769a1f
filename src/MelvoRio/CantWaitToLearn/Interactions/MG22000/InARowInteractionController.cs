/*
 * Runs a grid game in which the player lines up cells whose equations equal a target number. It
 * fills a square grid with generated equations, takes the target from the answer of a random
 * unanswered cell, and marks each clicked cell correct or incorrect. A full row, column or
 * diagonal of correct cells wins. When every such line holds an incorrect cell, the grid and view
 * are rebuilt from scratch. The grid and target live in the shared data, which the view reads when
 * it initialises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using MelvoRio.CantWaitToLearn.Exercise.Streetwise.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Utils;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Interactions.MG22000
{
    public class InARowInteractionController : BaseInteractionController<InARowInteractionData>
    {
        [Inject] private MathHelper mathHelper;
        [Inject] protected InARowInteractionView view;
        [Inject] private EquationOperator equationOperator;
        [Inject] private EntryDataProvider entryDataProvider;
        
        /// <summary>
        /// Smallest grid side allowed; a configured ColumnCount below this value is raised to it.
        /// </summary>
        private int defaultColumnCount = 3;
        
        protected override async UniTask Init()
        {
            // The grid and objective must exist before the view is initialised, because the view
            // builds one cell per grid entry and shows the objective.
            GenerateInteraction();
        
            await view.Init(data, equationOperator);
        }
        
        /// <summary>
        /// For example, a configured ColumnCount of 2 becomes 3 while 5 stays 5. The clamped value
        /// is also passed to the instructions as columnCount.
        /// </summary>
        private void GenerateInteraction()
        {
            //If the provided value is to low clamp it to defaultColumnCount
            data.ColumnCount = Math.Max(data.ColumnCount, defaultColumnCount);
            
            // The columnCount instruction variable is set only when the provider is a
            // MathInstructionProvider.
            if (instructionProvider is MathInstructionProvider mathProvider)
            {
                mathProvider.SetInstructionVar("columnCount", data.ColumnCount.ToString());
            }
            
            // Negative results and zeros are only allowed when the configured minimum is below
            // zero.
            var equationSettings = new EquationSettings(
                allowNegativeOutCome: data.MinValue < 0, 
                allowFractions: false, 
                allowZeros: data.MinValue < 0,
                allowCarryOverOrBorrowing: data.AllowCarryOverOrBorrowing
                , data.MinValue
                , data.MaxValue
            );
            
            //The plus puzzle view use a GridLayout and assumes a square matrix
            
            data.GridCells = new EquationsGridCellData[data.ColumnCount][];
            // Both dimensions use GridCells.Length, which equals ColumnCount, so the grid has
            // ColumnCount rows of ColumnCount cells indexed [row][column]. Each cell gets its own
            // equation, with 1000 passed as GenerateEquation's maxRetries limit.
            for (int i = 0; i < data.GridCells.Length; i++)
            {
                data.GridCells[i] = new EquationsGridCellData[data.GridCells.Length];
                for (int j = 0; j < data.GridCells.Length; j++)
                {
                    //Generate an equation for each grid cell
                    data.GridCells[i][j] = new EquationsGridCellData
                    {
                        State = EquationsGridCellState.None,
                        Equation = mathHelper.GenerateEquation(equationOperator, equationSettings, 1000)
                    };
                }
            }

            // The objective is picked only after every cell exists, because it is taken from one
            // cell's answer.
            data.Objective = PickNextObjective();
        }
        
        /// <summary>
        /// Plays the instruction entries for a repeat visit without allowing repeats. After 200 ms
        /// it queues the target-number instructions; the cast yields null when the provider is not
        /// an MG22000SeriesInstructionProvider. Because this is async void, callers continue before
        /// the delay ends.
        /// </summary>
        protected override async void PlayInstructions(List<IPlayableEntry> playableEntries = null, bool allowRepeat = true, bool storeAsPreviousPlayedEntry = true)
        {
            base.PlayInstructions(instructionProvider.GetInstructionEntries(firstTime: false), allowRepeat: false, storeAsPreviousPlayedEntry: true);
            await UniTask.Delay(200);
            instructor.AddInstructionsToQueue((instructionProvider as MG22000SeriesInstructionProvider)?.GetTargetInstructions());
        }
        
        /// <summary>
        /// The target comes from an unanswered cell, so at least one open cell matches it. Other
        /// open cells with the same result also count as correct when clicked; for a target of 5,
        /// both 2 + 3 and 1 + 4 qualify. Returns 0 once no cell is unanswered. Otherwise it stores
        /// the target as the targetNumber audio variable used by the instructions.
        /// </summary>
        private int PickNextObjective()
        {
            //Get all uncompleted cells
            List<EquationsGridCellData> uncompletedCells = data.GridCells.SelectMany(x => x).Where(x => x.State == EquationsGridCellState.None).ToList();

            if (uncompletedCells.Count == 0)
            {
                return 0;
            }
            
            // Shuffling and then taking the first element picks a random open cell.
            ListUtils.Shuffle(uncompletedCells);
            int result = (int)uncompletedCells[0].Equation.GetAnswer();
            Debug.Log($"{uncompletedCells[0].Equation.Numbers[0].ToString()} && {uncompletedCells[0].Equation.Numbers[1].ToString()}");
            if (instructionProvider is MathInstructionProvider mathProvider)
            {
                mathProvider.SetPlayableAudioVar("targetNumber", result);
            }

            return result;
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Each click arrives as a Pair whose Previous is the row and whose Current is the
            // column of the clicked cell.
            view.SubmittedAnswerRx.Subscribe(OnAnswerReceived).AddTo(this);
        }

        /// <summary>
        /// Handles one click. The cell's state is written before the win and blocked checks,
        /// because both checks read the states. A cell leaves the None state here, so it can no
        /// longer be chosen as the objective, and the view has already made it non-interactive.
        /// This is async void, so the 600 ms wait does not hold up the caller.
        /// </summary>
        private async void OnAnswerReceived(Pair<int> cellId)
        {
            Debug.Log($"Clicked > {cellId.Previous.ToString()} , {cellId.Current.ToString()}");
            // Get cell
            var cell = data.GridCells[cellId.Previous][cellId.Current];
            
            // Check answer
            bool isCorrect = data.Objective == (int)cell.Equation.GetAnswer();
            
            //Set the state on the correct cell
            cell.State = isCorrect ? EquationsGridCellState.AnsweredCorrectly : EquationsGridCellState.AnsweredIncorrectly;
            
            //Set feedback in view
            view.ShowFeedback(isCorrect, false);
            
            //Give view feedback on the used answer
            view.UpdateGridAfterAnswer(cellId, isCorrect);
            
            //Report answer to analytics
            SubmitAnswer(isCorrect);
            
            //Check if user won
            bool wonGame = CheckIfUserWon();
            // After a win, no new objective is picked and no further instructions are played from
            // here.
            if (wonGame)
            {
                return;
            }
            
            //Check if user can still complete any line
            bool isBlocked = CheckIfUserIsBlocked();
            // The reset regenerates the whole grid and replays the instructions; feedback for this
            // click has already been given.
            if (isBlocked) //Every line holds an incorrect answer, so start again..
            {
                ResetInteraction();
                return;
            }
            
            //Pick new objective
            data.Objective = PickNextObjective();
            
            //Set new objective in view
            view.UpdateWithNewObjective(data.Objective);
            
            //Give delay to show new state
            await UniTask.Delay(600);
            
            //Give instruction
            PlayInstructions((instructionProvider as MG22000SeriesInstructionProvider)?.GetTargetInstructions(), allowRepeat: true, storeAsPreviousPlayedEntry: false);
        }
        
        /// <summary>
        /// Completion uses the same test as a won line.
        /// </summary>
        protected override bool IsCompletedCheck()
        {
            return CheckIfUserWon();
        }
        
        /// <summary>
        /// After the pre-complete wait, the winning cells play their positive feedback one after
        /// another, each awaited before the next starts.
        /// </summary>
        protected override async UniTask CompleteFeedback()
        {
            await PreCompleteWait();
            
            List<EquationsGridCellView> winningGridCellViews = GetWinningGridCellViews();
            for (int i = 0; i < winningGridCellViews.Count; i++)
            {
                await winningGridCellViews[i].GetComponent<ButtonPosNegFeedback>().PositiveFeedback(true, popupMultiplier: 1.1f, shapeScale:-1);
            }
        }
        
        /// <summary>
        /// Destroys the current cell views, regenerates the grid and objective through Init, then
        /// replays the instructions. ColumnCount is already clamped, so the grid keeps its size.
        /// </summary>
        private async void ResetInteraction()
        {
            view.Reset();
            await Init();
            PlayInstructions();
        }
        
        /// <summary>
        /// Finds the cells of the first winning line, checked in the same order as CheckIfUserWon:
        /// rows from the top, then columns from the left, then cells [i][i], then cells [n-1-i][i].
        /// Only one line is returned even when several are complete, and the list is empty when
        /// none is.
        /// </summary>
        private List<EquationsGridCellView> GetWinningGridCellViews()
        {
            EquationsGridCellView[][] gridCellViews = view.GetgridCellViews();
            List<EquationsGridCellView> winningGridCellViews = new List<EquationsGridCellView>();
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWonGameRow = true;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[i][j].State != EquationsGridCellState.AnsweredCorrectly)
                    {
                        hasWonGameRow = false;
                    }
                }
                if (hasWonGameRow)
                {
                    for (int j = 0; j < data.ColumnCount; j++)
                    {
                        winningGridCellViews.Add(gridCellViews[i][j]);
                    }
                    return winningGridCellViews;
                }
            }
            
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWonGameColumn = true;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[j][i].State != EquationsGridCellState.AnsweredCorrectly)
                    {
                        hasWonGameColumn = false;
                    }
                }
                if (hasWonGameColumn)
                {
                    for (int j = 0; j < data.ColumnCount; j++)
                    {
                        winningGridCellViews.Add(gridCellViews[j][i]);
                    }
                    return winningGridCellViews;
                }
            }
            
            bool hasWonGameDiagonalUp = true;
            bool hasWonGameDiagonalDown = true;
            for (int i = 0; i < data.ColumnCount; i++)
            {
                if (data.GridCells[i][i].State != EquationsGridCellState.AnsweredCorrectly)
                {
                    hasWonGameDiagonalUp = false;
                }
                // With ColumnCount 3 this visits [2][0], [1][1] and [0][2].
                if (data.GridCells[data.ColumnCount - 1 - i][i].State != EquationsGridCellState.AnsweredCorrectly)
                {
                    hasWonGameDiagonalDown = false;
                }
            }
            
            if (hasWonGameDiagonalUp)
            {
                for (int i = 0; i < data.ColumnCount; i++)
                {
                    winningGridCellViews.Add(gridCellViews[i][i]);
                }
                return winningGridCellViews;
            }
            
            if (hasWonGameDiagonalDown)
            {
                for (int i = 0; i < data.ColumnCount; i++)
                {
                    winningGridCellViews.Add(gridCellViews[data.ColumnCount - 1 - i][i]);
                }
                return winningGridCellViews;
            }

            return winningGridCellViews;
        }

        /// <summary>
        /// True when any row, any column or either diagonal consists only of correctly answered
        /// cells. Unanswered cells count as not correct, so they prevent a win.
        /// </summary>
        private bool CheckIfUserWon()
        {
            //Check if any row is filled with correct cells, if so the user has won! Chosen by the user :)
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWonGameRow = true;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[i][j].State != EquationsGridCellState.AnsweredCorrectly)
                    {
                        hasWonGameRow = false;
                    }
                }
                if (hasWonGameRow)
                {
                    return true;
                }
            }
            
            //Check if any column is filled with correct cells, if so the user has won! Chosen by the user :)
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWonGameColumn = true;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[j][i].State != EquationsGridCellState.AnsweredCorrectly)
                    {
                        hasWonGameColumn = false;
                    }
                }
                if (hasWonGameColumn)
                {
                    return true;
                }
            }
            
            //Check if diagonal going up or down is filled with correct cells, if so the user has won! Chosen by the user :)
            bool hasWonGameDiagonalUp = true;
            bool hasWonGameDiagonalDown = true;
            for (int i = 0; i < data.ColumnCount; i++)
            {
                if (data.GridCells[i][i].State != EquationsGridCellState.AnsweredCorrectly)
                {
                    hasWonGameDiagonalUp = false;
                }
                if (data.GridCells[data.ColumnCount - 1 - i][i].State != EquationsGridCellState.AnsweredCorrectly)
                {
                    hasWonGameDiagonalDown = false;
                }
            }
            
            return hasWonGameDiagonalUp || hasWonGameDiagonalDown;
        }
        
        /// <summary>
        /// Returns false as soon as one line has no incorrect cell, because that line can still be
        /// completed even if some of its cells are unanswered. Returns true only when every row,
        /// every column and both diagonals each hold an incorrect cell. For example, on a 3x3 grid
        /// with incorrect cells at [0][0], [1][2] and [2][1], every row and column is covered but
        /// [2][0], [1][1], [0][2] is not, so play continues. One more incorrect cell at [1][1]
        /// blocks the game.
        /// </summary>
        private bool CheckIfUserIsBlocked()
        {
            //Check each row
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWrongAnswerChoice = false;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[i][j].State == EquationsGridCellState.AnsweredIncorrectly)
                    {
                        hasWrongAnswerChoice = true;
                    }
                }
                
                if (!hasWrongAnswerChoice)
                {
                    return false;
                }
            }
            
            //Check each column
            for (int i = 0; i < data.ColumnCount; i++)
            {
                bool hasWrongAnswerChoice = false;
                for (int j = 0; j < data.ColumnCount; j++)
                {
                    if (data.GridCells[j][i].State == EquationsGridCellState.AnsweredIncorrectly)
                    {
                        hasWrongAnswerChoice = true;
                    }
                }
            
                if (!hasWrongAnswerChoice)
                {
                    return false;
                }
            }
            
            //Check diagonal going up and diagonal going down
            bool hasDiagonalUpWrongAnswerChoice = false;
            bool hasDiagonalDownWrongAnswerChoice = false;
            for (int i = 0; i < data.ColumnCount; i++)
            {
                if (data.GridCells[i][i].State == EquationsGridCellState.AnsweredIncorrectly)
                {
                    hasDiagonalUpWrongAnswerChoice = true;
                }
                if (data.GridCells[data.ColumnCount - 1 - i][i].State == EquationsGridCellState.AnsweredIncorrectly)
                {
                    hasDiagonalDownWrongAnswerChoice = true;
                }
            }

            // Both diagonals must hold an incorrect cell; a single clean diagonal keeps the game
            // going.
            return hasDiagonalUpWrongAnswerChoice && hasDiagonalDownWrongAnswerChoice;
        }
    }
}
