/*
 * Wraps a caller-supplied predicate as a plot filter: Matches hands each item and the full
 * collection to it, so a result may depend on the other items. Settings pass through optional
 * delegates given to the constructor; without them GetSettings returns null and SetSettings does
 * nothing.
 */
using System;
using System.Collections.Generic;
using SytaRen.Plot.Filter;
using UnityEngine.Events;

/// <summary>
/// An <see cref="IPlotFilter{T}"/> that runs a given predicate on its data.
/// </summary>
/// <typeparam name="T"></typeparam>
/// <seealso cref="SytaRen.Plot.Filter.SingleListPlotFilter{T}" />
public class PredicateFilter<T> : IPlotFilter<T>, IHaveSettings
{
	public delegate void SettingsSetter(object setting);
	public delegate object SettingsGetter();

	private readonly Urgency _urgency;
	private readonly Func<T, IEnumerable<T>, bool> _predicate;
	private readonly string _id;
	private readonly SettingsSetter _setSettings;
	private readonly SettingsGetter _getSettings;

	public UnityEvent OnFilterChanged { get; } = new UnityEvent();

	/// <summary>
	/// Urgency defaults to Normal when not given.
	/// </summary>
	public PredicateFilter(string id, Func<T, IEnumerable<T>, bool> predicate, SettingsGetter getSettings = null, SettingsSetter setSettings = null, Urgency urgency = Urgency.Normal)
	{
		_urgency = urgency;
		_predicate = predicate;
		_id = id;
		_setSettings = setSettings;
		_getSettings = getSettings;
	}

	public virtual Urgency GetUrgency()
	{
		return _urgency;
	}

	/// <summary>
	/// Does nothing: matching relies only on the predicate, so no preparation from the data is done
	/// here.
	/// </summary>
	public virtual void Initialize(IEnumerable<T> data, bool reset = false)
	{
		
	}

	public bool Matches(T t, IEnumerable<T> all)
	{
		return _predicate(t, all);
	}

	public string GetID()
	{
		return _id;
	}

	public virtual object GetSettings()
	{
		return _getSettings?.Invoke();
	}

	public virtual void SetSettings(object settings)
	{
		_setSettings?.Invoke(settings);
	}
}
