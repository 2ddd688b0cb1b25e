/*
 * A graph dot: a square image of fixed size whose label, object name and color are set by
 * MultiGraph. It is created through a Zenject factory on a new GameObject, and MultiGraph then
 * parents it to a line and positions it.
 */
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Reports
{
    /// <summary>
    /// A dot on a line of a MultiGraph, labelled with its point's text.
    /// </summary>
    public class MultiGraphPoint : MonoBehaviour
    {
        public class Factory : PlaceholderFactory<MultiGraphPoint>
        {
            public class Custom : IFactory<MultiGraphPoint>
            {
                [Inject]
                public DiContainer Container { private get; set; }

                public MultiGraphPoint Create()
                {
                    // Instantiated through the container so injected members are filled; the new
                    // GameObject has no parent until MultiGraph sets one.
                    return Container.InstantiateComponentOnNewGameObject<MultiGraphPoint>();
                }
            }
        }

        private const float SIZE = 8f;

        public string Label { get; private set; }

        public void SetPoint(string label, Color color)
        {
            Label = label;
            name = label;
            Image dot = this.SecureComponent<Image>();
            dot.color = color;
            // Only the size is set here; the dot's anchors, and so its position, come from
            // MultiGraph.UpdateLines.
            dot.rectTransform.sizeDelta = new Vector2(SIZE, SIZE);
        }
    }
}
