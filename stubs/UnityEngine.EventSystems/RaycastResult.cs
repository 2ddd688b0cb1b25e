// Stand-in for Unity's event system (plain, headless): a UI object hit by a raycast from a screen point.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}
}
