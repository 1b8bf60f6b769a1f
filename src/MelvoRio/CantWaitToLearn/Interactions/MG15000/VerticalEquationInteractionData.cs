/*
 * Holds the settings for a vertical equation interaction, including each column's digits and
 * answer width, and turns them into analytics data. A finished interaction always counts as one
 * correct answer.
 */
using MelvoRio.CantWaitToLearn.Helper;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Exercise.Model;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.MG15000
{
    [Serializable]
    public class VerticalEquationInteractionData : BaseInteractionData
    {
        public List<EquationData> Equations { get; set; } = new List<EquationData>();
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Objective { get; set; }
        public bool AllowCarryOverOrBorrowing { get; set; }

        public List<List<int>> EquationColumns { get; set; }
        public List<int> NumberOfAnswerDigitsPerColumn { get; set; }

        public override int CountCorrectAnswers()
        {
            return 1;
        }
        public override string GetAnalyticsId()
        {
            return InteractionType;
        }
        public override Dictionary<string, object> GetAdditionalAnalyticsData()
        {
            // Each column becomes a bracketed, comma-separated group with no separator between
            // groups: columns [3,4] and [1,2,1] give "[3,4][1,2,1]". EquationColumns must be set,
            // as its Count is read.
            string equationColumnsData = "";
            for (int i = 0; i < EquationColumns.Count; i++)
            {
                equationColumnsData += "[" + string.Join(",", EquationColumns[i]) + "]";
            }
            // Wrapping the column string in a one-element array makes the join return it
            // unchanged. Equations is joined by each element's string form.
            return new()
            {
                { "MinValue",MinValue },
                { "MaxValue",MaxValue },
                { "Objective",Objective },
                { "AllowCarryOverOrBorrowing",AllowCarryOverOrBorrowing },
                { "EquationColumns",string.Join(",",new string[]{equationColumnsData }) },
                { "NumberOfAnswerDigitsPerColumn",string.Join(",",NumberOfAnswerDigitsPerColumn) },
                { "Equations",string.Join(",",Equations) }
            };
        }
    }
}
