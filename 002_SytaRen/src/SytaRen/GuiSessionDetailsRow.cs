using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.TransferModel.Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// Details row opened under a session in the student's sessions table: the session's book,
	/// the teacher notes, and the earlier readings of the same planned chain, with a button that
	/// replays the session. Clicking the row (onClick) closes it.
	/// </summary>
	public class GuiSessionDetailsRow : MonoBehaviour
	{
		public class Factory : PlaceholderFactory<SessionInfo, IEnumerable<SessionInfo>, GuiSessionDetailsRow>
		{
			public class Custom : IFactory<SessionInfo, IEnumerable<SessionInfo>, GuiSessionDetailsRow>
			{
				private const string RESOURCE_PATH = "Instantiate/Table/SessionDetailsRow";

				[Inject]
				public DiContainer Container { private get; set; }

				public GuiSessionDetailsRow Create(SessionInfo session, IEnumerable<SessionInfo> earlierSessions)
				{
					var row = Container.InstantiatePrefabResourceForComponent<GuiSessionDetailsRow>(RESOURCE_PATH);
					row.SetSession(session, earlierSessions);
					return row;
				}
			}
		}

		[SerializeField] private Button button = null;
		[SerializeField] private TMP_Text titleLabel = null;
		[SerializeField] private TMP_Text notesLabel = null;
		[SerializeField] private TMP_Text chainLabel = null;
		[SerializeField] private Button replayButton = null;

		[Inject]
		public EventManager EventManager { private get; set; }

		public Button.ButtonClickedEvent onClick
		{
			get { return button.onClick; }
		}

		/// <summary>
		/// Only the earlier sessions of the same chain are listed, oldest first.
		/// </summary>
		public void SetSession(SessionInfo session, IEnumerable<SessionInfo> earlierSessions)
		{
			titleLabel.SetTextSafe(session.Book?.Metadata?.Title);
			notesLabel.SetTextSafe(session.Notes == null ? null : string.Join("\n", session.Notes.Values));
			var chain = session.ChainInfo == null
				? Enumerable.Empty<SessionInfo>()
				: earlierSessions.Where(s => s.ChainInfo != null && s.ChainInfo.Id == session.ChainInfo.Id).OrderBy(s => s.GlobalStartTime);
			chainLabel.SetTextSafe(string.Join("\n", chain.Select(s => $"{s.ChainInfo.ChainIndex + 1}/{s.ChainInfo.ChainLength} {s.Book?.Metadata?.Title}")));
			replayButton.onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, Screen.GuiStudent.TransitionReplaySession(session)));
		}
	}
}
