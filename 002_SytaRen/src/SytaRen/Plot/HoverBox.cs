/*
 * Popup with a header text and a body that is either a text label or a caller-supplied GameObject.
 * Each SetBody first clears the previous body, so one body shows at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using SytaRen.Extensions;
using TMPro;

namespace SytaRen.Plot
{
    public class HoverBox : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text labelHeader = null;

        [SerializeField]
        private TMP_Text labelBody = null;

        private GameObject goBody = null;

        public void SetHeader(string text)
        {
            labelHeader.SetTextSafe(text);
        }

        public void SetBody(GameObject go)
        {
            Clear();

            // The box now owns this object; the next SetBody destroys it.
            goBody = go;
            go.SetActive(true);
            // Passing false keeps its local layout values while placing it beside the label under
            // the same parent.
            go.transform.SetParent(labelBody.transform.parent, false);
        }

        public void SetBody(string text)
        {
            Clear();

            labelBody.gameObject.SetActive(true);
            labelBody.SetTextSafe(text);
        }

        public void Show(bool toShow)
        {
            gameObject.SetActive(toShow);
        }

        private void Clear()
        {
            if (goBody != null)
            {
                Destroy(goBody);
                goBody = null;
            }
            labelBody.gameObject.SetActive(false);
        }
    }
}
