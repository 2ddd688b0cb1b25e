// Stand-in for Unity's event system (plain, headless): a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
