/*
 * Turns measured, relative rectangles of words and choice buttons into final positions inside a
 * content rectangle, following a TextAnchor alignment. Input rectangles use y values that grow
 * from row to row. The shared private FinalizeWordsLayout flips y against the content height and
 * shifts whole rows sideways. Button lists with more than four entries go into a two-column grid
 * from CalculateAbsoluteCoordinates, and shorter lists are laid out as one flow. In both cases
 * each button's own words are then finalized and moved so the first word takes the button's y
 * while the words keep their vertical spacing. All rectangles are changed in place.
 */
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Utilities;
using UnityEngine;

namespace SytaRen
{
    public static class UtilsWordLayout
    {
        /// <summary>
        /// Axis 0 maps left, center and right to 0, 0.5 and 1; any other axis maps upper, middle
        /// and lower to 0, 0.5 and 1. All nine named anchors are covered, so only a value outside
        /// the enum reaches the throw.
        /// </summary>
        public static float GetAlignmentOnAxis (int axis, TextAnchor textAlignment) {
            if (axis == 0) {
                switch (textAlignment) {
                    case TextAnchor.UpperLeft:
                    case TextAnchor.MiddleLeft:
                    case TextAnchor.LowerLeft:
                        return 0;

                    case TextAnchor.UpperCenter:
                    case TextAnchor.MiddleCenter:
                    case TextAnchor.LowerCenter:
                        return 0.5f;

                    case TextAnchor.UpperRight:
                    case TextAnchor.MiddleRight:
                    case TextAnchor.LowerRight:
                        return 1;
                }
            } else {
                switch (textAlignment) {
                    case TextAnchor.UpperLeft:
                    case TextAnchor.UpperCenter:
                    case TextAnchor.UpperRight:
                        return 0;

                    case TextAnchor.MiddleLeft:
                    case TextAnchor.MiddleCenter:
                    case TextAnchor.MiddleRight:
                        return 0.5f;

                    case TextAnchor.LowerLeft:
                    case TextAnchor.LowerCenter:
                    case TextAnchor.LowerRight:
                        return 1;
                }
            }

            throw new System.NotImplementedException();
        }

        public static void FinalizeWordsLayout(Rect contentRect, System.Collections.Generic.List<WordMeasure> words, TextAnchor textAlignment)
        {
            FinalizeWordsLayout(contentRect, words.Select(i => i as IMeasuredObject).ToList(), textAlignment);
        }
            
        public static void FinalizeWordsLayout(Rect contentRect, ButtonMeasure measuredObject, TextAnchor textAlignment)
        {
            // Wraps a single button in a list so it goes through the same alignment path as a flow
            // of objects.
            FinalizeWordsLayout(contentRect, new System.Collections.Generic.List<IMeasuredObject> { measuredObject }, textAlignment);
        }

        public static void FinalizeWordsLayout(
            Rect contentRect, System.Collections.Generic.List<ButtonMeasure> buttonMeasures, TextAnchor textAlignment) {
            
            // Five or more buttons use two columns; the gutter is the content width times the
            // padding fraction, scaled by 1 divided by (1 minus the left fraction).
            if (buttonMeasures.Count > 4)
            {
                float gutterWidth = contentRect.width * WordLayoutGroupBase.CONTENT_COLUMN_PADDING_FRACTION / (1f - WordLayoutGroupBase.LEFT_FROM_CONTENT_FRACTION);
                CalculateAbsoluteCoordinates(contentRect, buttonMeasures.Select(i => i as IMeasuredObject).ToList(), 2, gutterWidth, WordLayoutGroupBranching.ButtonYSpace);

                foreach (var buttonMeasure in buttonMeasures)
                {
                    if (!buttonMeasure.Words.Any())
                        continue;

                    // Keeps the content rect's y and height but takes the button's x and width, so
                    // words are aligned within their own button cell.
                    var rect = new Rect(contentRect) { x = buttonMeasure.Rect.X, width = buttonMeasure.Rect.Width };

                    FinalizeWordsLayout(rect, buttonMeasure.Words, textAlignment);

                    // The first word is the reference: every word keeps its offset from it, and
                    // that offset is added to the button's y.
                    float yOffset = buttonMeasure.Words.First().Rect.Y;
                    foreach (var word in buttonMeasure.Words) {
                        float delta = word.Rect.Y - yOffset;
                        word.Rect.Y = buttonMeasure.Rect.Y + delta;
                    }
                }
            }
            else
                FinalizeButtonsLayoutColumn(contentRect, buttonMeasures, textAlignment);
        }

        /// <summary>
        /// Buttons are aligned as one flow, with rows found by equal y. Each button's words are
        /// then aligned against the whole content rect, not the button's width, and moved to the
        /// button's y.
        /// </summary>
        public static void FinalizeButtonsLayoutColumn(Rect contentRect, System.Collections.Generic.List<ButtonMeasure> buttonMeasures, TextAnchor textAlignment)
        {
            FinalizeWordsLayout(contentRect, buttonMeasures.Select(i => i as IMeasuredObject).ToList(), textAlignment);

            foreach (var buttonMeasure in buttonMeasures)
            {
                if (!buttonMeasure.Words.Any())
                    continue;
                        
                FinalizeWordsLayout(contentRect, buttonMeasure.Words, textAlignment);

                float yOffset = buttonMeasure.Words.First().Rect.Y;
                foreach (var word in buttonMeasure.Words) {
                    float delta = word.Rect.Y - yOffset;
                    word.Rect.Y = buttonMeasure.Rect.Y + delta;
                }
            }
        }

        static void FinalizeWordsLayout(Rect contentRect, System.Collections.Generic.List<IMeasuredObject> measuredObjects, TextAnchor textAlignment)
        {
            // Returns early on an empty list, which also keeps Max and First below from throwing.
            if (measuredObjects.Count == 0)
                return;

            float xAlignment = GetAlignmentOnAxis(0, textAlignment);
            float yAlignment = GetAlignmentOnAxis(1, textAlignment);

            // The offset depends on the lowest bottom edge and the first object's height, scaled
            // by the vertical alignment. Upper anchors give 0. Middle, with height 500, bottom 120
            // and height 30, gives 0.5 × (410 minus the constant).
            float maxBottom = measuredObjects.Max(w => w.Rect.YMax);
            float lineHeight = measuredObjects.First().Rect.Height;
            float yOffset = yAlignment * (contentRect.height - maxBottom + lineHeight - 76.799995f);
                    
            // Left alignment needs no row widths: y becomes height minus y minus yOffset (500 and
            // 40 give 460 when yOffset is 0), and x is shifted by xMin.
            if (xAlignment == 0)
            {
                foreach (var measuredObject in measuredObjects)
                {
                    measuredObject.Rect.Y = contentRect.height - measuredObject.Rect.Y - yOffset;
                    measuredObject.Rect.X = contentRect.xMin + measuredObject.Rect.X;
                }
            }
            else
            {
                // Groups consecutive objects with equal Y into rows and takes a row's width as the
                // XMax of its last object. For example, a 400-wide content area and a row ending
                // at 300 give a centered offset of 0.5 × 100 = 50.
                float contentWidth = contentRect.width;
                int startIndex = 0;
                float thisRowY = measuredObjects[0].Rect.Y;
                float prevMaxRight = measuredObjects[0].Rect.X;
                for (int i = 0; i < measuredObjects.Count; ++i)
                {
                    IMeasuredObject measuredObject = measuredObjects[i];

                    // A row ends only when Y changes between neighbours, so the input must arrive
                    // row by row and left to right.
                    if (measuredObject.Rect.Y != thisRowY)
                    {
                        float rowWidth = prevMaxRight;
                        float xOffset = xAlignment * (contentWidth - rowWidth);

                        for (int j = startIndex; j < i; j++)
                        {
                            var rect = measuredObjects[j].Rect;
                            rect.X = contentRect.xMin + rect.X + xOffset;
                            rect.Y = contentRect.height - rect.Y - yOffset;
                        }
                        startIndex = i;
                    }

                    prevMaxRight = measuredObject.Rect.XMax;
                    thisRowY = measuredObject.Rect.Y;
                }

                // The last row is flushed after the loop; it is skipped when its final right edge
                // is not above 0.
                if (prevMaxRight > 0)
                {
                    float width = prevMaxRight;
                    float xOffset = xAlignment * (contentWidth - width);

                    for (int i = startIndex; i < measuredObjects.Count; i++)
                    {
                        var rect = measuredObjects[i].Rect;
                        rect.X = contentRect.xMin + rect.X + xOffset;
                        rect.Y = contentRect.height - rect.Y - yOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Lays objects out in a grid and centers each one in its cell. Example: 5 objects in 2
        /// columns give 3 rows. Width 400 with padding 20 gives columns of 190. Each row is as tall
        /// as its tallest object, and the rows are stacked with y values that count down from the
        /// top.
        /// </summary>
        static void CalculateAbsoluteCoordinates(Rect container, System.Collections.Generic.List<IMeasuredObject> measuredObjects, int columns, float xPadding, float yPadding)
        {
            int rows = Mathf.CeilToInt(measuredObjects.Count / (float)columns);

            float maxColumnWidth         = (container.width - (columns - 1) * xPadding) / columns;
            float requiredContainerHeight = 0;

            var rowHeights = new System.Collections.Generic.List<float>();

            for (int i = 0 ; i < rows ; ++i)
            {
                float rowHeight = 0f;
                for (int j = 0 ; j < columns ; ++j)
                {
                    int index = i * columns + j;
                    if (index >= measuredObjects.Count)
                        break;

                    rowHeight = Mathf.Max(rowHeight, measuredObjects[index].Rect.Height);
                }

                rowHeights.Add(rowHeight);
                requiredContainerHeight += rowHeight;
            }

            requiredContainerHeight += (rows - 1) * yPadding;

            float xOffset = container.xMin;
            // Centers the grid vertically by halving the leftover height, adjusted by the first
            // object's height and the constant. First throws on an empty list, which the caller's
            // count check avoids.
            float yOffset = (container.height - requiredContainerHeight + measuredObjects.First().Rect.Height - 76.799995f) * 0.5f;

            for (int i = 0 ; i < rows ; ++i)
            {
                float rowHeight = rowHeights[i];
                float yRow = yOffset + requiredContainerHeight;

                for (int j = 0 ; j < columns ; ++j)
                {
                    int index = i * columns + j;
                    if (index >= measuredObjects.Count)
                        break;

                    var measuredObject = measuredObjects[index];
                    float xBtn = xOffset + j * (maxColumnWidth + xPadding) + (maxColumnWidth - measuredObject.Rect.Width) / 2f;
                    // Centers the object vertically inside its row by moving down half of the
                    // height difference.
                    float yBtn = yRow - (rowHeight - measuredObject.Rect.Height) / 2f;
                    measuredObject.Rect.X = xBtn;
                    measuredObject.Rect.Y = yBtn;
                }

                // Three 40-high rows with padding 10 need 140 in total, so the rows sit at yOffset
                // + 140, + 90 and + 40.
                requiredContainerHeight -= rowHeight + yPadding;
            }
        }
    }
}
