// Stand-in for Unity's event system (plain, headless): the data of a pointer event.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }

		/// <summary>
		/// The pointer's screen position.
		/// </summary>
		public Vector2 position { get; set; }

		/// <summary>
		/// The pointer's movement since the last event.
		/// </summary>
		public Vector2 delta { get; set; }
	}
}
