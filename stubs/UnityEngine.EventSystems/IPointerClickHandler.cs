// Stand-in for Unity's event system (plain, headless): a UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
