/*
 * Describes what one table cell shows: either a sprite or styled text, since TableViewCell takes
 * the image branch whenever Image is set. Each constructor fills every field, so a cell never
 * keeps part of an earlier setup. Text cells default to the shared table cell color and image
 * cells to white.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace SytaRen.Table
{
    [Serializable]
    public struct TableCellContents
    {
        public string Text;

        public Sprite Image;
        /// <summary>
        /// Zero means the cell keeps the sprite's native size; any other value becomes the image's
        /// sizeDelta.
        /// </summary>
        public Vector2 ImageSize;
        /// <summary>
        /// Called with the cell image's RectTransform; the cell kills the returned tween on its
        /// next SetContents.
        /// </summary>
        public Func<RectTransform, Tweener> ImageAnimation;

        public Color Color;
        public TMPro.FontStyles FontStyle;
        public TMPro.HorizontalAlignmentOptions HorizontalAlignment;
        
        /// <summary>
        /// Chosen over the next constructor when a FontStyles value is the second argument, because
        /// FontStyles cannot convert to Color?. This constructor lets the alignment be set but
        /// keeps the default color.
        /// </summary>
        public TableCellContents(string text, TMPro.FontStyles fontStyle, TMPro.HorizontalAlignmentOptions horizontalAlignment = TMPro.HorizontalAlignmentOptions.Left)
        {
            this.Text = text;
            this.Color = DRASATORConstants.COLOR_TABLE_CELL;
            this.FontStyle = fontStyle;
            this.Image = null;
            this.ImageSize = Vector2.zero;
            this.ImageAnimation = null;
            this.HorizontalAlignment = horizontalAlignment;
        }
        
        public TableCellContents(string text, Color? color = null, TMPro.FontStyles fontStyle = TMPro.FontStyles.Normal)
        {
            this.Text = text;
            this.Color = color ?? DRASATORConstants.COLOR_TABLE_CELL;
            this.FontStyle = fontStyle;
            this.Image = null;
            this.ImageSize = Vector2.zero;
            this.ImageAnimation = null;
            this.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
        }
        
        public TableCellContents(Sprite sprite, Color? color = null)
        {
            this.Text = null;
            this.Image = sprite;
            this.ImageSize = Vector2.zero;
            this.Color = color ?? Color.white;
            this.FontStyle = TMPro.FontStyles.Normal;
            this.ImageAnimation = null;
            this.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
        }
    }
}
