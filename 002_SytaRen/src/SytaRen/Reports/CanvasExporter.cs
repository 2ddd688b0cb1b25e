using SytaRen.Extensions;
using UnityEngine;

namespace SytaRen.Reports
{
    /// <summary>
    /// An off-screen canvas with its own camera, for turning UI into pictures: place a rect in the
    /// canvas, grab the pixels of an area, and clean the canvas again.
    /// </summary>
    public class CanvasExporter : MonoBehaviour
    {
        [SerializeField]
        private Camera exportCamera = null;

        [SerializeField]
        private RectTransform canvasRoot = null;

        public void CleanCanvas()
        {
            canvasRoot.Clear();
        }

        /// <summary>
        /// Puts the rect into the canvas covering bounds, measured from the canvas' bottom left.
        /// </summary>
        public void PlaceInCanvas(RectTransform rect, Rect bounds)
        {
            rect.SetParent(canvasRoot, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;
            rect.anchoredPosition = bounds.position;
            rect.sizeDelta = bounds.size;
        }

        /// <summary>
        /// Renders the canvas with the export camera and copies the pixels of bounds.
        /// </summary>
        public Texture2D GrabToTexture2D(Rect bounds)
        {
            RenderTexture target = RenderTexture.GetTemporary(UnityEngine.Screen.width, UnityEngine.Screen.height, 24);
            exportCamera.targetTexture = target;
            exportCamera.Render();
            RenderTexture.active = target;

            var texture = new Texture2D((int)bounds.width, (int)bounds.height);
            texture.ReadPixels(bounds, 0, 0);
            texture.Apply();

            exportCamera.targetTexture = null;
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(target);
            return texture;
        }
    }
}
