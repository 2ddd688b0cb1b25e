// Stand-in for Unity's UI events (plain, headless): the listener list shared by every UnityEvent arity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> listeners = new List<Delegate>();

		protected void AddDelegate(Delegate call)
		{
			if (call != null)
				listeners.Add(call);
		}

		protected void RemoveDelegate(Delegate call)
		{
			// Removes every registration of the same target and method, as Unity does.
			listeners.RemoveAll(l => l.Equals(call));
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		/// <summary>
		/// A copy, so listeners may add or remove listeners while the event runs.
		/// </summary>
		protected Delegate[] GetDelegates()
		{
			return listeners.ToArray();
		}
	}
}
