using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A way of logging in shown inside the login screen (a prefab per DataSource, made by
/// LoginModeFactory).
/// </summary>
public interface ILoginMode
{
	GameObject gameObject { get; }

	/// <summary>
	/// The control that takes focus first, or null when the mode has none.
	/// </summary>
	Selectable GetFirstSelectable();

	/// <summary>
	/// Resets the mode for the next login.
	/// </summary>
	void Clear();
}
