// Stand-in for Unity's event system (plain, headless): the data handed to UI event handlers.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
