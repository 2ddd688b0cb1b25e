using UnityEngine;

namespace SytaRen
{
	/// <summary>
	/// Keeps this object over a target rect elsewhere in the UI: same place on screen and same size,
	/// so children laid out on it line up with the target. Subclasses name the target.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class ScreenPosMirrorer : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		/// <summary>
		/// Subclasses may call Start early; it places the object over the target at once.
		/// </summary>
		protected void Start()
		{
			OnStart();
			Mirror();
		}

		protected virtual void OnStart()
		{
		}

		protected abstract RectTransform GetPositionTarget();

		private void LateUpdate()
		{
			Mirror();
		}

		private void Mirror()
		{
			RectTransform target = GetPositionTarget();
			if (target == null)
			{
				return;
			}
			var rt = (RectTransform)transform;
			Vector3 targetScale = target.lossyScale;
			Vector3 parentScale = rt.parent != null ? rt.parent.lossyScale : Vector3.one;
			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.pivot = target.pivot;
			rt.sizeDelta = new Vector2(target.rect.width * targetScale.x / parentScale.x, target.rect.height * targetScale.y / parentScale.y);
			rt.position = target.position;
		}
	}
}
