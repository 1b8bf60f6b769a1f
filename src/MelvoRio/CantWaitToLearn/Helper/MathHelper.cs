/*
 * Produces random numbers, answer lists and arithmetic equations for exercises, plus digit helpers
 * used for carry-over and borrowing checks. GetRandomEquationData keeps state between calls on the
 * same instance: the last equation list it saw and the equations already picked from it. This lets
 * repeated calls cycle through a custom list without repeats until every entry has been used.
 * GenerateEquation draws operands either from that list or from the settings range and retries
 * until EntryEquation.IsEquationAllowed accepts the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class MathHelper
    {
        /// <summary>
        /// The previous list is compared by operand and operator values, not by reference;
        /// usedEquations holds the picks made since the last reset.
        /// </summary>
        private List<EquationData> previousExcerciseEquations = new List<EquationData>();
        private List<EquationData> usedEquations = new List<EquationData>();

        public int GetRandomNumber(int min, int max, bool maxExclusive = false)
        {
            // Unity's integer Range excludes its upper bound, so adding one makes max inclusive,
            // e.g. (1, 10) yields 1 to 10.
            return UnityEngine.Random.Range(min, maxExclusive ? max : max + 1);
        }

        public EquationData GetRandomEquationData(List<EquationData> equations)
        {
            //Check if its the same as the previous set of equations
            var previousEquations = previousExcerciseEquations.Select(i => (i.FirstOperand, i.OperatorSymbol, i.SecondOperand));
            var inputEquations = equations.Select(i => (i.FirstOperand, i.OperatorSymbol, i.SecondOperand));

            // The history restarts when the list's values differ from last time or when all have
            // been used. For example, with three equations the fourth call sees three used and
            // starts over, so each equation repeats only after all were picked.
            if (!previousEquations.SequenceEqual(inputEquations) || equations.Count <= usedEquations.Count)
            {
                previousExcerciseEquations = equations;
                usedEquations = new List<EquationData>();
            }

            var eqs = new List<EquationData>(equations);
            EquationData selected;
            // Because used entries always number fewer than the list after the check above, at
            // least one candidate remains; an empty input list makes the index below throw.
            foreach (var usedEquation in usedEquations)
            {
                // Used equations are matched by value rather than by reference, and each use
                // removes one matching entry.
                int usedIndex = eqs.FindIndex(x => x.FirstOperand == usedEquation.FirstOperand && x.OperatorSymbol == usedEquation.OperatorSymbol && x.SecondOperand == usedEquation.SecondOperand);
                if (usedIndex >= 0)
                    eqs.RemoveAt(usedIndex);
            }
            selected = eqs[UnityEngine.Random.Range(0, eqs.Count)];
            usedEquations.Add(selected);

            // This fallback only applies when the list itself contains a null element.
            if (selected != null)
                return selected;
            else
                return equations[UnityEngine.Random.Range(0, equations.Count)];
        }

        /// <summary>
        /// With allDifferent, count must not exceed the number of values in the range, otherwise
        /// the retry loop never ends.
        /// </summary>
        public List<int> GetListOfRandomNumbers(int count, int min, int max, bool allDifferent = true, bool maxExclusive = false)
        {
            List<int> numbers = new List<int>();
            for (int i = 0; i < count; i++)
            {
                int number = GetRandomNumber(min, max, maxExclusive);
                while (allDifferent && numbers.Contains(number))
                {
                    number = GetRandomNumber(min, max, maxExclusive);
                }
                numbers.Add(number);
            }
            return numbers;
        }

        public List<int> GetListOfRandomAnswers(int count, int min, int max, int objective, bool allDifferent = true, bool maxExclusive = false)
        {
            List<int> numbers = new List<int>();
            //Place correct answer somewhere in the list
            int index = UnityEngine.Random.Range(0, count);
            for (int i = 0; i < count; i++)
            {
                if (i == index)
                {
                    numbers.Add(objective);
                }
                else
                {
                    int number = GetRandomNumber(min, max, maxExclusive);
                    // Distractors never equal the objective, so with allDifferent the range needs
                    // at least count - 1 other values.
                    while ((allDifferent && numbers.Contains(number)) || number == objective)
                    {
                        number = GetRandomNumber(min, max, maxExclusive);
                    }
                    numbers.Add(number);
                }
            }
            return numbers;
        }

        public int GetRandomNumberFromList(List<int> numbers)
        {
            // An empty list throws because index 0 is out of range.
            return numbers[UnityEngine.Random.Range(0, numbers.Count)];
        }

        public static bool HasCarryOver(int value1, int value2)
        {
            var digitList1 = GetNumberAsDigitList(value1);
            var digitList2 = GetNumberAsDigitList(value2);
            // Reversing aligns the units digits at index 0. Columns are compared only while both
            // numbers have digits. For example, 27 and 15 give 7 + 5 = 12, which is true, while
            // 125 and 3 give 5 + 3 = 8 and stop at the tens.
            digitList1.Reverse();
            digitList2.Reverse();
            for (int i = 0; i < digitList1.Count; i++)
            {
                if (i >= digitList2.Count)
                    return false;

                if ((digitList1[i] + digitList2[i]) > 9)
                    return true;
            }
            return false;
        }

        public static bool HasBorrowing(int value1, int value2)
        {
            var digitList1 = GetNumberAsDigitList(value1);
            var digitList2 = GetNumberAsDigitList(value2);
            // A column borrows when value1's digit is smaller, e.g. 52 and 17 give 2 - 7 < 0,
            // which is true; only columns present in both numbers are checked.
            digitList1.Reverse();
            digitList2.Reverse();
            for (int i = 0; i < digitList1.Count; i++)
            {
                if (i >= digitList2.Count)
                    return false;

                if ((digitList1[i] - digitList2[i]) < 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Digits come most significant first, e.g. 305 gives [3, 0, 5]; a negative number throws
        /// because "-" can't be parsed as an int.
        /// </summary>
        public static List<int> GetNumberAsDigitList(int number)
        {
            string numberString = number.ToString();
            List<int> digits = new List<int>();

            for (int i = 0; i < numberString.Length; i++)
            {
                digits.Add(int.Parse(numberString[i].ToString()));
            }

            return digits;
        }

        public EntryEquation GenerateEquation(EquationOperator op, EquationSettings settings = null, int maxRetries = 1000)
        {
            // A missing settings object is replaced with defaults whose message range reads -1000
            // to 1000.
            if(settings == null)
            {
                settings = new EquationSettings(false, false, false, true, -1000, 1000, false, null);
            }

            int firstOperand, secondOperand;
            EntryEquation equation;
            int retries = 0;
            do
            {
                retries++;

                if (settings.UseCustomEquation)
                {
                    // Only the operands come from the custom data; the operator is always op.
                    var data = GetRandomEquationData(settings.Equations);
                    firstOperand = data.FirstOperand;
                    secondOperand = data.SecondOperand;
                }
                else
                {
                    firstOperand = GetRandomNumber(settings.MinValue, settings.MaxValue, false);
                    secondOperand = GetRandomNumber(settings.MinValue, settings.MaxValue, false);
                }

                equation = new EntryEquation(firstOperand, op, secondOperand);
            }
            while (retries <= maxRetries && !equation.IsEquationAllowed(settings));

            // Retries is incremented before each attempt, so with the default 1000 the loop stops
            // after attempt 1001 and that case throws.
            if (retries > maxRetries)
            {
                throw new UnityException($"Unable to generate an equation within range {settings.MinValue}-{settings.MaxValue}. Operator: {op}. Carry over / borrowing allowed: {settings.AllowCarryOverOrBorrowing}");
            }
            return equation;
        }

        public static string GetOperatorInTextForm(EquationOperator equationOperator)
        {
            return equationOperator switch
            {
                EquationOperator.plus => "+",
                EquationOperator.minus => "-",
                EquationOperator.divide => "÷",
                EquationOperator.multiply => "×",
                EquationOperator.equals => "=",
                EquationOperator.bracket => "()",
                _ => string.Empty
            };
        }

        public static List<int> GetDigitsInNumber(int number)
        {
            if (number == 0)
                return new List<int> { 0 };

            var digits = new List<int>();

            // Negative numbers skip the loop and yield an empty list. 407 divides to 40 remainder
            // 7, 4 remainder 0, then 0 remainder 4, and the reversal gives [4, 0, 7].
            while (number > 0)
            {
                number = Math.DivRem(number, 10, out int remainder);
                digits.Add(remainder);
            }
            digits.Reverse();
            return digits;
        }
    }
}
