using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Helpers on engine objects: components, the hierarchy, rects and colours.
    /// </summary>
    public static class UnityExtensions
    {
        private static readonly Vector2 GUI_SIZE = new Vector2(1366, 768);

        /// <summary>
        /// The component of type T on the object, added first if it has none.
        /// </summary>
        public static T SecureComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        public static T SecureComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.SecureComponent<T>();
        }

        /// <summary>
        /// The rect's size with the scale of all its parents applied.
        /// </summary>
        public static Vector2 Size(this RectTransform rectTransform)
        {
            return Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
        }

        /// <summary>
        /// The object's rect in the fixed 1366x768 GUI, from its bottom left corner, as
        /// ScreenController.GetGUIPosition gives it.
        /// </summary>
        public static Rect GetGUIPosition(this Component component, bool withLossyScale = true)
        {
            var rect = component.GetComponent<RectTransform>();
            Vector2 size = withLossyScale ? rect.Size() : rect.rect.size;
            var ratio = new Vector2(GUI_SIZE.x / UnityEngine.Screen.width, GUI_SIZE.y / UnityEngine.Screen.height);
            Vector2 corner = Vector2.Scale(new Vector2(rect.position.x - rect.pivot.x * size.x, rect.position.y - rect.pivot.y * size.y), ratio);
            return new Rect(corner, Vector2.Scale(size, ratio));
        }

        public static Rect GetGUIPosition(this GameObject gameObject, bool withLossyScale = true)
        {
            return gameObject.transform.GetGUIPosition(withLossyScale);
        }

        public static JsonRect ToJsonRect(this Rect rect)
        {
            return new JsonRect(rect.x, rect.y, rect.width, rect.height);
        }

        /// <summary>
        /// True for a destroyed engine object as well as for null.
        /// </summary>
        public static bool IsDestroyed(this Object obj)
        {
            return obj == null;
        }

        /// <summary>
        /// Copies the prefab at the resource path and answers its component T. Inside a scene context
        /// the copy is made by its container, so the copy's [Inject] members are filled.
        /// </summary>
        public static T InstantiatePrefab<T>(this Component component, string resourcePath) where T : Component
        {
            var context = Object.FindObjectOfType<SceneContext>();
            if (context != null && context.Container != null)
            {
                return context.Container.InstantiatePrefabResourceForComponent<T>(resourcePath);
            }
            var prefab = Resources.Load<GameObject>(resourcePath);
            return Object.Instantiate(prefab).GetComponent<T>();
        }

        /// <summary>
        /// Runs the action on the next frame.
        /// </summary>
        public static Coroutine StartNextFrame(this MonoBehaviour behaviour, Action action)
        {
            return behaviour.StartCoroutine(NextFrame(action));
        }

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Destroys every child at the end of the frame; with detach they leave the parent at once.
        /// </summary>
        public static void Clear(this Transform transform, bool detach = false)
        {
            transform.ClearWhere(go => true, detach);
        }

        /// <summary>
        /// Destroys the children that match; with detach they leave the parent at once.
        /// </summary>
        public static void ClearWhere(this Transform transform, Func<GameObject, bool> predicate, bool detach)
        {
            foreach (Transform child in transform)
            {
                if (predicate(child.gameObject))
                {
                    if (detach)
                    {
                        child.SetParent(null, false);
                    }
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// The components T on the direct children, in sibling order.
        /// </summary>
        public static List<T> GetChildren<T>(this Transform transform)
        {
            var result = new List<T>();
            foreach (Transform child in transform)
            {
                T component = child.GetComponent<T>();
                if (component != null)
                {
                    result.Add(component);
                }
            }
            return result;
        }

        /// <summary>
        /// The other children of this transform's parent.
        /// </summary>
        public static List<Transform> GetSiblings(this Transform transform)
        {
            var result = new List<Transform>();
            if (transform.parent == null)
            {
                return result;
            }
            foreach (Transform sibling in transform.parent)
            {
                if (sibling != transform)
                {
                    result.Add(sibling);
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the sprite at the resource path.
        /// </summary>
        public static void SetSprite(this Image image, string resourcePath)
        {
            image.SetSprite(Resources.Load<Sprite>(resourcePath));
        }

        public static void ForceLayout(this LayoutGroup layoutGroup)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)layoutGroup.transform);
        }

        public static Color WithAlpha(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// "#RRGGBBAA" in upper case.
        /// </summary>
        public static string ToHex(this Color color)
        {
            return "#" + string.Concat(new[] { color.r, color.g, color.b, color.a }
                .Select(c => Mathf.RoundToInt(Mathf.Clamp01(c) * 255).ToString("X2")));
        }
    }
}
