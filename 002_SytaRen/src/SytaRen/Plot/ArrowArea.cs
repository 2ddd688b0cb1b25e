/*
 * Draws a two-point line inside a plot area. The area's Min and Max are set to the box spanned by
 * the line's two ends. The line's points are written as 0/1 corners of that box, so each end lands
 * at the corner it occupies.
 */
using SytaRen.Plot.Controls;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace SytaRen.Plot
{
    public class ArrowArea : PlotArea
    {
        [SerializeField]
        UILineRenderer line;
        public float Padding
        {
            get
            {
                return line.rectTransform.offsetMin.x;
            }
            set
            {
                // Positive offsetMin and negative offsetMax shrink the rect inward by value on
                // every side; the getter reads only offsetMin.x, so it holds only while padding is
                // set through this setter.
                line.rectTransform.offsetMin = new Vector2(value, value);
                line.rectTransform.offsetMax = new Vector2(-value, -value);
            }
        }
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetColor(Color color)
        {
            line.color = color;
        }

        public UILineRenderer GetLine()
        {
            return line;
        }

        public void SetEnds(Vector2 back, Vector2 front)
        {
            Min = new Vector2(Mathf.Min(back.x, front.x), Mathf.Min(back.y, front.y));
            Max = new Vector2(Mathf.Max(back.x, front.x), Mathf.Max(back.y, front.y));
            // Example: back (2,0), front (0,3) gives backBottom false and backRight true, so
            // Points[0] = (1,0) and Points[1] = (0,1). Equal coordinates count as false. Points
            // must hold at least two entries.
            bool backBottom = front.x > back.x;
            bool backRight = front.y > back.y;
            line.Points[0] = new Vector2(System.Convert.ToSingle(!backBottom), System.Convert.ToSingle(!backRight));
            line.Points[1] = new Vector2(System.Convert.ToSingle(backBottom), System.Convert.ToSingle(backRight));
        }

        public override void SetLimitedRight(bool isLimited)
        {

        }

        public override void SetLimitedTop(bool isLimited)
        {

        }
    }
}
