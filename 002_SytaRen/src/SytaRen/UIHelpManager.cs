using UnityEngine.Events;

namespace SytaRen
{
	/// <summary>
	/// Whether the UI help marks are shown. The help button toggles it; every MarkdownTrigger
	/// listens to OnToggleUIHelp.
	/// </summary>
	public class UIHelpManager
	{
		public bool IsShowingUIHelp { get; private set; } = false;

		public UnityEvent<bool> OnToggleUIHelp { get; } = new UnityEvent<bool>();

		public void ToggleShowUIHelp()
		{
			IsShowingUIHelp = !IsShowingUIHelp;
			OnToggleUIHelp.Invoke(IsShowingUIHelp);
		}
	}
}
