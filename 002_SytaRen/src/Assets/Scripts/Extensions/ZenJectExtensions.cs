/*
 * Registers a Zenject factory for a MonoBehaviour type that builds each instance from a new
 * prefab, loaded from the resource path ResourceFactory gives for that type.
 */
using SytaRen;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Extensions
{
    public static class ZenJectExtensions
    {
        public static void BindResourceFactory<TValue>(this DiContainer container)
            where TValue : MonoBehaviour
        {
            container.BindIFactory<TValue>().FromComponentInNewPrefabResource(ResourceFactory<TValue>.GetResourcePath());
        }
    }
}
