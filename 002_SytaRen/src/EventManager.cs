/*
 * Keeps an ordered list of subscriptions for each event and, when the event is triggered, calls
 * them in the order they were added, either at once or one frame later through a coroutine on this
 * object. Each subscription stores the delegate as given, so it can be found again, and a wrapper
 * that adapts that delegate to the common (sender, payload) call. Unsubscribing finds the
 * subscription by delegate equality, so it needs a delegate equal to the one that was subscribed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The program's event bus (a scene object, bound by DRASATORInstaller from its prefab).
/// Handlers receive the sending MonoBehaviour and an optional payload.
/// </summary>
public class EventManager : MonoBehaviour
{
	public enum Event
	{
		EndTransition,
		InvokeTransition,
		OnActiveInstitutionChanged,
		OnApplicationQuit,
		OnAttentionChanged,
		OnAttentionHide,
		OnAttentionPatternChange,
		OnAttentionUndoHide,
		OnBack,
		OnBeginBook,
		OnChoiceMade,
		OnCreateReport,
		OnCreateUser,
		OnDataCollect,
		OnDataSaved,
		OnEditInstitution,
		OnEditReading,
		OnEditTeacher,
		OnHelpCharacter,
		OnHelpSelected,
		OnLayoutFlawDetected,
		OnLogin,
		OnLoginError,
		OnLoginSessionExpired,
		OnLogout,
		OnPageChanged,
		OnPrePageChange,
		OnPromptDeleteReading,
		OnScreenChanged,
		OnSelectHelp,
		OnServerConnClosed,
		OnServerConnOpened,
		OnSessionEndOfBook,
		OnSessionEnding,
		OnSessionSaved,
		OnSessionTerminated,
		OnShowWizard,
		OnStudentLoggedIn,
		OnTeacherLoggedIn,
		OnTrackerConnectionLost,
		OnTrackerConnectionRestored,
		OnTrackerInvalid,
		OnTrackerMeasured,
		OnTrackerNotFound,
		OnUnhandledServerError,
		OnUserLoggedIn,
		OnWordAddClicked,
		OnWordClicked,
		OnWordHover,
		StartLoading,
		TerminateBook
	}

	/// <summary>
	/// Handler is the delegate as subscribed, used by Remove and UnSubscribeToAll to find the
	/// subscription; Invoke is the wrapper that TriggerEvent calls.
	/// </summary>
	private class Subscription
	{
		public Delegate Handler;
		public Action<MonoBehaviour, object> Invoke;
	}

	private readonly Dictionary<Event, List<Subscription>> subscriptions = new Dictionary<Event, List<Subscription>>();

	public void SubscribeTo(Event e, Action handler)
	{
		Add(e, handler, (sender, payload) => handler());
	}

	public void SubscribeTo(Event e, Action<MonoBehaviour, object> handler)
	{
		Add(e, handler, handler);
	}

	public void SubscribeTo<T>(Event e, Action<MonoBehaviour, T> handler)
	{
		// A null payload reaches the handler as default(T), e.g. 0 for an int; any other payload
		// is cast to T, which throws InvalidCastException if the payload is not a T.
		Add(e, handler, (sender, payload) => handler(sender, payload == null ? default(T) : (T)payload));
	}

	public void UnSubscribeTo(Event e, Action handler)
	{
		Remove(e, handler);
	}

	public void UnSubscribeTo(Event e, Action<MonoBehaviour, object> handler)
	{
		Remove(e, handler);
	}

	public void UnSubscribeTo<T>(Event e, Action<MonoBehaviour, T> handler)
	{
		Remove(e, handler);
	}

	/// <summary>
	/// Removes every handler whose target is the given subscriber.
	/// </summary>
	public void UnSubscribeToAll(object subscriber)
	{
		foreach (var list in subscriptions.Values)
		{
			// Every event's list is searched; a subscription is removed only when its delegate's
			// Target is this exact object.
			list.RemoveAll(s => ReferenceEquals(s.Handler.Target, subscriber));
		}
	}

	public void TriggerEvent(Event e, MonoBehaviour sender = null, object payload = null)
	{
		List<Subscription> list;
		if (!subscriptions.TryGetValue(e, out list))
		{
			return;
		}

		// Handlers may subscribe or unsubscribe while the event runs.
		foreach (var subscription in list.ToArray())
		{
			subscription.Invoke(sender, payload);
		}
	}

	public void TriggerEventNextFrame(Event e, MonoBehaviour sender = null, object payload = null)
	{
		StartCoroutine(TriggerNextFrame(e, sender, payload));
	}

	private IEnumerator TriggerNextFrame(Event e, MonoBehaviour sender, object payload)
	{
		// The coroutine resumes on the next frame; if this object is deactivated or destroyed
		// before then, the event is never triggered.
		yield return null;
		TriggerEvent(e, sender, payload);
	}

	private void Add(Event e, Delegate handler, Action<MonoBehaviour, object> invoke)
	{
		List<Subscription> list;
		if (!subscriptions.TryGetValue(e, out list))
		{
			list = new List<Subscription>();
			// A list is made on the first subscription to an event and is kept even after it
			// becomes empty.
			subscriptions[e] = list;
		}
		list.Add(new Subscription { Handler = handler, Invoke = invoke });
	}

	private void Remove(Event e, Delegate handler)
	{
		List<Subscription> list;
		if (subscriptions.TryGetValue(e, out list))
		{
			// Only the first equal subscription is removed, so a handler that was subscribed twice
			// must be unsubscribed twice.
			var index = list.FindIndex(s => Equals(s.Handler, handler));
			if (index >= 0)
			{
				list.RemoveAt(index);
			}
		}
	}
}
