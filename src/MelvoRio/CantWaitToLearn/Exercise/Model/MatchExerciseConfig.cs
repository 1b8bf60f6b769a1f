/*
 * Holds settings for arithmetic equations. EquationSettings has a value range, flags for zeros,
 * negative outcomes, fractions and carry-over or borrowing, and an optional custom list of
 * EquationData. Each EquationData is a first operand, an operator symbol string and a second
 * operand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Exercise.Model
{
    public class EquationSettings
    {
        public bool AllowZeros { get; set; }
        public bool AllowNegativeOutCome { get; set; }
        public bool AllowFractions { get; set; }
        public bool AllowCarryOverOrBorrowing { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool UseCustomEquation { get; set; }
        public List<EquationData> Equations { get; set; }

        /// <summary>
        /// By default only carry-over or borrowing is allowed, the range runs from -1000 to 1000,
        /// and custom equations are off.
        /// </summary>
        public EquationSettings(bool allowNegativeOutCome = false, bool allowFractions = false, 
            bool allowZeros = false, bool allowCarryOverOrBorrowing = true,int minValue = -1000
            , int maxValue = 1000, bool useCustomEquation = false, List<EquationData> equations = null)
        {
            this.AllowNegativeOutCome = allowNegativeOutCome;
            this.AllowFractions = allowFractions;
            this.AllowCarryOverOrBorrowing = allowCarryOverOrBorrowing;
            this.AllowZeros = allowZeros;
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.UseCustomEquation = useCustomEquation;
            // A null argument becomes an empty list, so Equations is never null right after
            // construction.
            this.Equations = equations ?? new List<EquationData>();
        }
    }

    [Serializable]
    public class EquationData
    {
        public int FirstOperand;
        public string OperatorSymbol;
        public int SecondOperand;
    }
}
