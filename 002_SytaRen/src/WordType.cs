using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SytaRen;
using SytaRen.Utilities.Extensions;

/// <summary>
/// List-based word type. These use text assets from Resources/WordTypes.
/// </summary>
public class ListWordType : IWordType
{
	private static readonly string FOLDER = "WordTypes";

	private HashSet<string> words;
	private string filename;

	public static IEnumerable<ListWordType> GetAll()
	{
		TextAsset[] all = Resources.LoadAll<TextAsset>(FOLDER);
		return all.Select(a => new ListWordType(a));
	}

	public static ListWordType Get(string filename)
	{
		// The ".txt" suffix is appended when missing, so "nouns" and "nouns.txt" load the same
		// asset.
		if(!filename.EndsWith(".txt")) filename += ".txt";

		TextAsset type = Resources.Load<TextAsset>(FOLDER + "/" + System.IO.Path.GetFileNameWithoutExtension(filename));

		if(type == null)
		{
			// Throws instead of returning null; WordTypeUtils.Get catches this to fall back to the
			// calculated types.
			throw new System.NullReferenceException(string.Format("The text asset \"{0}\" does not exist in Resources/{1}/.", filename, FOLDER));
		}

		return new ListWordType(type);
	}

	private ListWordType(TextAsset text)
	{
		filename = text.name;

		// Lines are split only on '\n' and empty lines are dropped; entries are cleaned and
		// lower-cased exactly as lookups are, so "Cat\r" matches "cat" only if CleanWord strips
		// the '\r'.
		string[] lines = text.text.Split(new[] {'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
		words = new HashSet<string>(lines.Select(s => Word.CleanWord(s).ToLower()));
	}

	/// <summary>
	/// Determines whether the word type contains the given word. Trims non-interpunct punctuation before making comparisons. Case-insensitive
	/// </summary>
	public bool ContainsWord(string word)
	{
		return words.Contains(Word.CleanWord(word).ToLower());
	}

	/// <summary>
	/// Returns the name of the word type
	/// </summary>
	public string GetName()
	{
		return filename;
	}

	public override string ToString()
	{
		// Lists every word, so the result can be long for big lists.
		return string.Format("WordType={0} ({1}):[{2}]", filename, words.Count, words.BuildString(", "));
	}
}

/// <summary>
/// Contains utilities for instantiating and managing word types.
/// </summary>
public class WordTypeUtils
{
	private static readonly Dictionary<string, IWordType> cache = new Dictionary<string, IWordType>();
	private static bool hasAll = false;
	/// <summary>
	/// Finds and returns the word type with the given name. This returns a list-based word type, or a calculated one if the given one is not a list type.
	/// </summary>
	public static IWordType Get(string name)
	{
		// Words are cached under GetName, which for list types is the asset name without ".txt"; a
		// request that includes ".txt" therefore misses the cache on every call.
		if(!cache.ContainsKey(name))
		{
			IWordType wt;
			try { wt = ListWordType.Get(name); }
			catch(System.NullReferenceException) { wt = null; }
			wt = wt ?? CalcWordType.Get(name);
			if(wt != null) cache[wt.GetName()] = wt;
			return wt;
		}

		return cache[name];
	}

	/// <summary>
	/// Returns all instantiated word types
	/// </summary>
	public static IEnumerable<IWordType> GetAll()
	{
		if(!hasAll)
		{
			// Calculated types are added after list types, so a calculated type overrides a list
			// type with the same name.
			foreach(var wt in ListWordType.GetAll())
			{
				cache[wt.GetName()] = wt;
			}

			foreach(var wt in CalcWordType.GetAll())
			{
				cache[wt.GetName()] = wt;
			}

			hasAll = true;
		}

		// This is a live view of the cache; a later Get that adds an entry changes an enumeration
		// that is in progress.
		return cache.Values;
	}
}
