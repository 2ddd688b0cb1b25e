/*
 * Measures a word's preferred size and a list of widths through an IMeasurer label, and caches
 * both under the token index so a repeated request for the same token skips the work. Call
 * PerformMeasuring first, then read the cached results with GetMeasuredPrefSize and
 * GetMeasuredWidths. Reset clears the cached token so the next call measures again.
 */
using SytaRen.Screen.Controller;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SytaRen
{
    public class WordMeasurerWrapper
    {
        private IMeasurer Measurer { get; }
        private IScreenController ScreenController { get; }

        private int? _lastMeasuredToken = null;
        private Vector2 _lastMeasuredSize;
        private List<float> _lastMeasuredWidths;

        private const float WORD_PADDING_HORIZONTAL = 0.24f;
        private const float WORD_PADDING_VERTICAL = 0.2f;

        public WordMeasurerWrapper(IMeasurer measurer, IScreenController screenController)
        {
            Measurer = measurer;
            ScreenController = screenController;
        }

        private void PrepareMeasurer(bool isBold, bool isItalic, int fontSize)
        {
            // Scales the layout font size from a 768-unit-high reference to the current GUI
            // height. For example, 32 at a GUI height of 1080 gives round(45.0) = 45.
            int size = Mathf.RoundToInt((fontSize / 768f) * ScreenController.GuiSize.y); //guis height is 768
            Measurer.Label.fontSize = size;
            // Padding grows with the scaled size. At size 45 the left and right margins are 10.8
            // and the top and bottom margins are 9.
            Measurer.Label.margin = new Vector4(WORD_PADDING_HORIZONTAL * size, WORD_PADDING_VERTICAL * size, WORD_PADDING_HORIZONTAL * size, WORD_PADDING_VERTICAL * size);
            Measurer.IsBold = isBold;
            Measurer.IsItalic = isItalic;
        }

        public void PerformMeasuring(bool isBold, bool isItalic, int fontSize, string rawWord, int tokenIndex)
        {
            // Only the token index is compared, so the cached values are kept until Reset even if
            // the style or text passed in changes.
            if (_lastMeasuredToken == tokenIndex)
            {
                // word already measured
                return;
            }

            PrepareMeasurer(isBold, isItalic, fontSize);
            _lastMeasuredToken = tokenIndex;

            // final values are calculated using different method, therefore we need it
            _lastMeasuredSize = Measurer.Label.GetPreferredValuesOptimizedForNonAutoSize(rawWord);
            _lastMeasuredWidths = Measurer.Label.GetSizesAfterCalculatingPreferred(rawWord);
        }

        public Vector2 GetMeasuredPrefSize()
        {
            return _lastMeasuredSize;
        }

        public void Reset()
        {
            _lastMeasuredToken = null;
        }

        public List<float> GetMeasuredWidths()
        {
            return _lastMeasuredWidths;
        }
    }
}
