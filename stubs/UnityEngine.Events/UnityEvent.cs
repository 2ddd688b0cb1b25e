// Stand-in for Unity's UI events (plain, headless): events with listeners added in code, invoked in the order added.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddDelegate(call);

		public void RemoveListener(UnityAction call) => RemoveDelegate(call);

		/// <summary>
		/// Runs only listeners added in code; unlike Unity, this stub keeps no persistent listeners
		/// set in the Inspector.
		/// </summary>
		public void Invoke()
		{
			foreach (var d in GetDelegates())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddDelegate(call);

		public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

		public void Invoke(T0 arg0)
		{
			foreach (var d in GetDelegates())
				((UnityAction<T0>)d)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

		public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (var d in GetDelegates())
				((UnityAction<T0, T1>)d)(arg0, arg1);
		}
	}
}
