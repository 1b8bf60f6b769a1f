/*
 * Holds an arithmetic exercise as numbers with operators between them, evaluates it, and checks
 * the answer and operands against EquationSettings. Two-number equations are computed directly.
 * Longer ones go through DoEquation, which resolves bracket, then multiply and divide, then plus
 * and minus, merging its working lists one pair per pass. IsEquationAllowed calls GetAnswer and
 * then applies range, zero, sign, fraction and carry-over rules in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Exercise.Model;

namespace MelvoRio.CantWaitToLearn.Helper
{
    public class EntryEquation
    {
        /// <summary>
        /// Default settings for bubble equations.
        /// These settings assume (natural) integers
        /// Allow range of -1000 to 1000 for default ;). Carry-overs and borrowing are not allowed.
        /// </summary>
        private static readonly EquationSettings DefaultSettings = new EquationSettings(
            allowCarryOverOrBorrowing: false,
            allowFractions: false,
            allowNegativeOutCome: false,
            allowZeros: true,
            minValue: -1000,
            maxValue: 1000,
            useCustomEquation: false,
            equations: null
        );

        /// <summary>
        /// Operators[i] sits between Numbers[i] and Numbers[i + 1].
        /// </summary>
        public int[] Numbers;
        public EquationOperator[] Operators;

        public EntryEquation(int number1, EquationOperator @operator, int number2)
        {
            Numbers = new int[] { number1, number2 };
            Operators = new EquationOperator[] { @operator };
        }

        /// <summary>
        /// The arrays are stored as given, not copied, so later changes by the caller also change
        /// this equation.
        /// </summary>
        public EntryEquation(int[] numbers, EquationOperator[] operators)
        {
            Operators = operators;
            Numbers = numbers;
        }

        public float GetAnswer()
        {
            // Anything other than exactly two numbers goes to DoEquation. For two numbers, divide
            // uses float division (7 divide 2 gives 3.5), and other operators go to DoCalculation.
            if (Numbers.Length != 2) return DoEquation();

            if (Operators[0] == EquationOperator.divide)
                return Numbers[0] / (float)Numbers[1];

            return DoCalculation(Numbers[0], Operators[0], Numbers[1]);
        }

        public float DoEquation()
        {
            float result = 0;

            // Precedence is only needed when divide, multiply or bracket appears; otherwise the
            // else branch folds left to right.
            if (Operators.Contains(EquationOperator.divide) || Operators.Contains(EquationOperator.multiply) ||
                Operators.Contains(EquationOperator.bracket))
            {
                var operators = new List<EquationOperator>();
                // These are working copies: numbers become floats so division keeps fractions, and
                // operators drop equals. Each pass merges two adjacent numbers, or the plus/minus
                // pass folds the rest and finishes.
                var numbers = Numbers.Select(i => (float)i).ToList();
                operators.AddRange(Operators.Where(op => op != EquationOperator.equals));

                var finished = false;
                while (!finished)
                {
                    // A single remaining number is the answer and ends the loop after this pass.
                    if (numbers.Count == 1)
                    {
                        result = numbers[0];
                        finished = true;
                    }

                    if (operators.Contains(EquationOperator.bracket))
                    {
                        // Only the first bracket is resolved per pass. It merges numbers[i - 1]
                        // and numbers[i] using the operator before it (multiply, minus, otherwise
                        // addition) and removes both that operator and the bracket. For example,
                        // [2, 3] with [multiply, bracket] becomes [6] with no operators.
                        for (int i = 0; i < operators.Count; i++)
                        {
                            if (operators[i] == EquationOperator.equals) break;
                            if (operators[i] == EquationOperator.bracket)
                            {
                                if (operators[i - 1] == EquationOperator.multiply)
                                {
                                    var combinedValue = numbers[i - 1] * numbers[i];
                                    operators.RemoveAt(i);
                                    operators.RemoveAt(i - 1);
                                    numbers[i - 1] = combinedValue;
                                    numbers.RemoveAt(i);
                                    break;
                                }

                                if (operators[i - 1] == EquationOperator.minus)
                                {
                                    var combinedValue = numbers[i - 1] - numbers[i];
                                    operators.RemoveAt(i);
                                    operators.RemoveAt(i - 1);
                                    numbers[i - 1] = combinedValue;
                                    numbers.RemoveAt(i);
                                    break;
                                }
                                else
                                {
                                    var combinedValue = numbers[i - 1] + numbers[i];
                                    operators.RemoveAt(i);
                                    operators.RemoveAt(i - 1);
                                    numbers[i - 1] = combinedValue;
                                    numbers.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                    else if (operators.Contains(EquationOperator.divide) || operators.Contains(EquationOperator.multiply))
                    {
                        // Resolves the leftmost multiply or divide per pass by merging numbers[i]
                        // with numbers[i + 1]. For example, [2, 3, 4] with [plus, multiply]
                        // becomes [2, 12] with [plus], and the next pass adds to 14.
                        for (int i = 0; i < operators.Count; i++)
                        {
                            if (operators[i] == EquationOperator.equals) break;
                            if (operators[i] == EquationOperator.multiply || operators[i] == EquationOperator.divide)
                            {
                                if (operators[i] == EquationOperator.multiply)
                                {
                                    var combinedValue = numbers[i] * numbers[i + 1];
                                    operators.RemoveAt(i);
                                    numbers[i] = combinedValue;
                                    numbers.RemoveAt(i + 1);
                                    break;
                                }
                                else
                                {
                                    // Float division, so 3 divide 2 merges to 1.5 rather than
                                    // truncating.
                                    var combinedValue = numbers[i] / numbers[i + 1];
                                    operators.RemoveAt(i);
                                    numbers[i] = combinedValue;
                                    numbers.RemoveAt(i + 1);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only plus and minus remain here; anything other than minus is treated as
                        // addition and accumulated into numbers[0] from left to right.
                        for (int i = 0; i < operators.Count; i++)
                        {
                            if (operators[i] == EquationOperator.minus)
                            {
                                numbers[0] -= numbers[i + 1];
                            }
                            else
                            {
                                numbers[0] += numbers[i + 1];
                            }
                        }

                        result = numbers[0];
                        finished = true;
                    }
                }
            }
            else
            {
                // Plain left-to-right fold with no precedence that stops at the first equals; for
                // example, 5 plus 3 minus 2 equals 9 yields 6.
                for (var i = 0; i < Numbers.Length; i++)
                {
                    if (i == 0)
                        result = Numbers[i];
                    else if (Operators[i - 1] == EquationOperator.equals)
                        break;
                    else
                        result = DoCalculation(result, Operators[i - 1], Numbers[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if the given equation satisfies all constraints, using the given settings.
        /// Assumes natural integer numbers for default settings.
        /// </summary>
        /// <param name="settings">Custom constraints for this equation type. Defaults to standard natural integer settings if null.</param>
        /// <returns>If the equation is allowed to be shown to the user</returns>
        public bool IsEquationAllowed(EquationSettings settings)
        {
            if (settings == null)
            {
                settings = DefaultSettings;
            }

            // The answer is computed before the custom-equation check, so evaluation runs even
            // when every other rule is skipped.
            var result = GetAnswer();
            if (settings.UseCustomEquation)
            {
                return true;
            }

            // Bounds are inclusive: with the default range of -1000 to 1000, an answer of exactly
            // 1000 passes.
            if (result < settings.MinValue || result > settings.MaxValue)
            {
                // Return false if answer is outside allowed range
                return false;
            }

            foreach (var number in Numbers)
            {
                if (number < settings.MinValue || number > settings.MaxValue)
                {
                    // Return false if any of the numbers are outside the allowed range
                    return false;
                }
            }

            if (!settings.AllowZeros)
            {
                // The zero rule covers both the answer and every operand.
                if (result == 0 || Numbers.Any(number => number == 0))
                {
                    // Return false if a zero is included in answer or numbers
                    return false;
                }
            }

            if (!settings.AllowNegativeOutCome)
            {
                if (result < 0)
                {
                    // Return false if answer is negative
                    return false;
                }
            }

            if (!settings.AllowFractions)
            {
                // The remainder by 1 keeps the fractional part; for example, 3.5 % 1 is 0.5, so 7
                // divide 2 is rejected.
                bool isNumberFloat = result % 1 != 0;
                if (isNumberFloat)
                {
                    // Return false because answer is a fraction
                    return false;
                }
            }

            if (!settings.AllowCarryOverOrBorrowing)
            {
                // The carry-over rule is only applied to single-operator equations, and only plus
                // and minus are checked; multiply and divide pass.
                if (Operators.Length > 1)
                {
                    Debug.LogWarning("Warning: carry-over or borrowing checks on equations with multiple operators is not implemented. Ignoring the check.");
                }
                else
                {
                    switch (Operators[0])
                    {
                        case EquationOperator.plus:
                            if (MathHelper.HasCarryOver(Numbers[0], Numbers[1]))
                            {
                                return false;
                            }
                            break;
                        case EquationOperator.minus:
                            if (MathHelper.HasBorrowing(Numbers[0], Numbers[1]))
                            {
                                return false;
                            }
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Division is not handled here: GetAnswer divides two-number equations itself, and
        /// DoEquation only folds with this method when no divide is present. Any operator other
        /// than plus, minus and multiply returns -1.
        /// </summary>
        private float DoCalculation(float number1, EquationOperator equationOperator, int number2)
        {
            switch (equationOperator)
            {
                case EquationOperator.plus:
                    return number1 + number2;
                case EquationOperator.minus:
                    return number1 - number2;
                case EquationOperator.multiply:
                    return number1 * number2;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Prints each number and then the operator at the same index, each followed by a space;
        /// for example, [4, 5] with [plus] gives "4 plus 5 " with a trailing space. Operators at
        /// index Numbers.Length or beyond are not printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < Numbers.Length; ++i)
            {
                stringBuilder.Append(Numbers[i]).Append(" ");
                if (i < Operators.Length)
                {
                    stringBuilder.Append(Operators[i]).Append(" ");
                }
            }

            return stringBuilder.ToString();
        }
    }
}
