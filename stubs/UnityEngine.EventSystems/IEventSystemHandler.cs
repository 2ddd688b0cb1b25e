// Stand-in for Unity's event system (plain, headless): the marker of every UI event handler interface.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
