/*
 * Base for plot elements placed by data-space bounds Min and Max. Each Update, also in edit mode,
 * compares the bounds with the last ones acted on. When any of the four values differ, it asks the
 * nearest PlotLayout up the hierarchy to refresh positions. Subclasses supply SetLimitedRight and
 * SetLimitedTop.
 */
using SytaRen.Plot.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Plot
{
    [ExecuteInEditMode]
    public abstract class PlotArea : MonoBehaviour, IPlotElement
    {
        [SerializeField]
        private Vector2 _min = Vector2.zero;

        [SerializeField]
        private Vector2 _max = Vector2.one;

        /// <summary>
        /// Packed as (min.x, min.y, max.x, max.y) and starts equal to the field defaults, so an
        /// area left at (0,0)-(1,1) triggers no refresh.
        /// </summary>
        Vector4 prevCoords = new Vector4(0, 0, 1, 1);

        public Vector2 Min
        {
            get
            {
                return _min;
            }
            set
            {
                _min = value;
            }
        }

        public Vector2 Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
            }
        }

        void Update()
        {
            if (_min.x != prevCoords.x || _min.y != prevCoords.y || _max.x != prevCoords.z || _max.y != prevCoords.w)
            {
                var parent = GetComponentInParent<PlotLayout>();
                if(parent != null)
                {
                    parent.RefreshPositions();
                    // Stored only after a layout was found, so an area with no PlotLayout keeps
                    // checking every frame and refreshes once it gets one.
                    prevCoords = new Vector4(_min.x, _min.y, _max.x, _max.y);
                }
            }
        }

        public abstract void SetLimitedRight(bool isLimited);

        public abstract void SetLimitedTop(bool isLimited);

        /// <summary>
        /// Backed by non-nullable fields, so these never return null here.
        /// </summary>
        public float? XMin => _min.x;
        public float? XMax => _max.x;
        public float? YMin => _min.y;
        public float? YMax => _max.y;
        GameObject IPlotElement.gameObject => base.gameObject;

        public bool IgnoreForBounds
        {
            get
            {
                return _ignoreForBounds;
            }
            set
            {
                _ignoreForBounds = value;
            }
        }

        [SerializeField]
        bool _ignoreForBounds = false;
    }
}
