/*
 * Detects a tap sequence on the screen corners. Each frame it takes the newly pressed pointers,
 * maps them to a corner region, and advances a step counter when they all fall in the expected
 * entry of ActivationSequence. Finishing the list raises the base OnActivation and starts over. A
 * wrong tap starts over at once, and so does a gap longer than PatternStepTimeout between correct
 * taps. Awake must run before Update, since it creates the reused touch list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Syvovo.InputUtils
{
    public class ScreenTapPatternActivator : AbstractPatternActivator
    {
        #region Public Types
        /// <summary>
        /// Undefined marks positions outside all four corner regions; the corners take the values 0
        /// to 3.
        /// </summary>
        public enum ScreenQuadrant
        {
            Undefined = -1,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }
        #endregion

        #region Public Variables
        public List<ScreenQuadrant> ActivationSequence;
        public float PatternStepTimeout = 1f; // How many seconds to count until reset the proceed with the sequence pattern
        /// <summary>
        /// Share of the width and height that each corner band spans from the edge; 0.2 on a
        /// 1000x500 screen means x below 200 or above 800, and y below 100 or above 400.
        /// </summary>
        [Range(0f,0.5f)] public float QuadrantSizeRatio = 0.2f;

        public bool ShowDebugArea = false;
        #endregion

        #region Private Variables
        int _patternStep;
        /// <summary>
        /// Seconds left to make the next correct tap; it counts down only after the first step.
        /// </summary>
        float _remainingTimeout;
        List<int> _touches;
        #endregion

        #region Unity Monobehaviour
        protected void Awake()
        {
            _touches = new List<int>();

            _patternStep = 0;
            _remainingTimeout = PatternStepTimeout;
        }

        protected void Update()
        {
            if (ActivationSequence.Count > 0)
                UpdateSequenceCheck();
        }
        #endregion

        #region Helper Methods
        private void UpdateSequenceCheck()
        {
            // First, check if there is any timeout
            if (_patternStep > 0)
            {
                // Unscaled time is used, so a timeScale of 0 does not stop the countdown.
                _remainingTimeout -= Time.unscaledDeltaTime;
                if (_remainingTimeout <= 0f)
                {
                    // Reset pattern
                    _patternStep = 0;
                    _remainingTimeout = PatternStepTimeout;
                    // A tap on the frame that resets is not read.
                    return;
                }
            }

            // No timeout for reseting the pattern, check how many touches are there and try to proceed with the pattern
            _touches.Clear();
            TouchInputHelper.GetDownTouches(_touches);
            if (_touches.Count > 0)
            {
                // Try to proceed with the sequence activation
                if (AreTouchesUnderSequence(_patternStep, _touches))
                {
                    // Finger/Mouse are over the current pattern step

                    // Proceed with the sequence activation
                    _patternStep++;
                    // Every correct tap restarts the full time window.
                    _remainingTimeout = PatternStepTimeout;

                    // Handle activation finished
                    if (_patternStep >= ActivationSequence.Count)
                    {
                        Debug.Log("[ScreenTapPatternActivator] Screen Tap Pattern Activation complete!");

                        TriggerActivation();

                        // Reset activation sequence
                        _patternStep = 0;
                        return;
                    }
                }
                else
                {
                    // Finger/Mouse are not over the current pattern step
                    _patternStep = 0;
                }
            }
        }

        /// <summary>
        /// True only when the list is non-empty and every new pointer lies in the expected corner;
        /// two fingers landing in different corners fail the step.
        /// </summary>
        private bool AreTouchesUnderSequence(int sequenceStep, List<int> touches)
        {
            ScreenQuadrant expectedQuadrant = ActivationSequence[sequenceStep];
            if (touches.Count > 0)
            {
                for (int i = 0; i < touches.Count; i++)
                {
                    Vector2 touchPosition = TouchInputHelper.GetTouchPosition(touches[i]);
                    ScreenQuadrant quadrant = GetScreenPositionQuadrant(touchPosition);
                    // An Undefined entry in ActivationSequence can therefore never be matched.
                    if (quadrant == ScreenQuadrant.Undefined || quadrant != expectedQuadrant)
                        return false;
                }

                // All touches are under the expected quadrant!
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unity screen positions start at the bottom-left, so a small y maps to a Bottom result.
        /// For example, on a 1000x500 screen with ratio 0.2, (50, 450) passes y &gt; 400 and x &lt;
        /// 200 and gives TopLeft, while (500, 450) gives Undefined.
        /// </summary>
        private ScreenQuadrant GetScreenPositionQuadrant(Vector2 position)
        {
            // Check if touch position is on up/down boundaries
            bool isInTopBoundary = position.y < Screen.height * QuadrantSizeRatio;
            bool isInBottomBoundary = position.y > Screen.height - QuadrantSizeRatio * Screen.height;
            if (!isInTopBoundary && !isInBottomBoundary)
                return ScreenQuadrant.Undefined;

            bool isInLeftBoundary = position.x < Screen.width * QuadrantSizeRatio;
            bool isInRightBoundary = position.x > Screen.width - QuadrantSizeRatio * Screen.width;
            if (!isInLeftBoundary && !isInRightBoundary)
                return ScreenQuadrant.Undefined;

            if (!isInBottomBoundary)
            {
                if (!isInLeftBoundary)
                {
                    return ScreenQuadrant.BottomRight;
                }
                else
                {
                    return ScreenQuadrant.BottomLeft;
                }
            }
            else
            {
                if (!isInLeftBoundary)
                {
                    return ScreenQuadrant.TopRight;
                }
                else
                {
                    return ScreenQuadrant.TopLeft;
                }
            }
        }
        #endregion
    }
}
