/*
 * Holds a static ReloadPage that only writes a log line.
 */
using SytaRen;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SytaRen
{
    public class WebGlJsUtils : MonoBehaviour
    {
        public static void ReloadPage()
        {
            Debug.Log("Page Reloaded...");
        }
    }
}
