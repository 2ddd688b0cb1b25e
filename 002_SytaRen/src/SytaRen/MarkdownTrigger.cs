using SytaRen.Extensions;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// Help for one UI object. While the UI help is shown, a help mark fades in at the object's top
	/// right corner; clicking it opens the help text named TextAssetKey in a box beside the object,
	/// placed by BoxAnchor (components below zero choose by themselves).
	/// </summary>
	public class MarkdownTrigger : MonoBehaviour
	{
		public class Factory : PlaceholderFactory<GameObject, MarkdownTrigger>
		{
			public class Custom : IFactory<GameObject, MarkdownTrigger>
			{
				[Inject]
				public DiContainer Container { private get; set; }

				/// <summary>
				/// The trigger is added to the target object itself.
				/// </summary>
				public MarkdownTrigger Create(GameObject target)
				{
					return Container.InstantiateComponent<MarkdownTrigger>(target);
				}
			}
		}

		private const float MARK_SIZE = 16f;

		[Inject]
		public EventManager EventManager { private get; set; }

		[Inject]
		public UIHelpManager Help { private get; set; }

		public string TextAssetKey { get; set; }

		public Vector2 BoxAnchor { get; set; } = new Vector2(-1f, -1f);

		private Image mark = null;

		private void Start()
		{
			mark = new GameObject("UIHelpMark").AddComponent<Image>();
			mark.transform.SetParent(transform, false);
			mark.rectTransform.anchorMin = Vector2.one;
			mark.rectTransform.anchorMax = Vector2.one;
			mark.rectTransform.sizeDelta = new Vector2(MARK_SIZE, MARK_SIZE);
			mark.color = DRASATORConstants.COLOR_UI_HELP.WithAlpha(0f);
			mark.SecureComponent<LayoutElement>().ignoreLayout = true;
			mark.SecureComponent<Button>().onClick.AddListener(ShowHelp);
			mark.SecureComponent<GuiUIHelpIcon>();
			mark.raycastTarget = false;

			Help.OnToggleUIHelp.AddListener(OnToggleUIHelp);
			if (Help.IsShowingUIHelp)
			{
				OnToggleUIHelp(true);
			}
		}

		private void OnDestroy()
		{
			Help?.OnToggleUIHelp.RemoveListener(OnToggleUIHelp);
		}

		private void OnToggleUIHelp(bool isShowing)
		{
			// The mark only takes clicks while it is shown.
			mark.raycastTarget = isShowing;
			if (isShowing)
			{
				mark.GetComponent<GuiUIHelpIcon>().Show();
			}
			else
			{
				mark.GetComponent<GuiUIHelpIcon>().Hide();
			}
		}

		private void ShowHelp()
		{
			var settings = new GuiMarkdownTextOverlay.Settings
			{
				MarkdownTextKey = TextAssetKey,
				SetBoxNear = gameObject.GetGUIPosition(),
				BoxAnchor = BoxAnchor
			};
			EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this,
				ScreenTransition.CreatePushTransition<GuiMarkdownTextOverlay, GuiMarkdownTextOverlay.Settings>(settings));
		}
	}
}
