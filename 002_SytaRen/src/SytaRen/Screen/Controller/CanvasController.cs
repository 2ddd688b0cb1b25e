/*
 * A MonoBehaviour whose Awake is empty, so it adds no behaviour.
 */
using UnityEngine;


namespace SytaRen.Screen.Controller
{
    public class CanvasController : MonoBehaviour
    {
        /// <summary>
        /// Initialization
        /// </summary>
        private void Awake()
        {

        }
    }
}
