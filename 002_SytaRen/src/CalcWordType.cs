using SytaRen;
using SytaRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

public class CalcWordType : IWordType
{
	private string name;

	private Func<string, bool> calc;

	/// <summary>
	/// Built when the type is first used; a duplicate name keeps the last definition.
	/// </summary>
	private static readonly Dictionary<string, CalcWordType> cache = GetAllDict();
	
	private static Dictionary<string, CalcWordType> GetAllDict()
	{
		IEnumerable<CalcWordType> all = GetAll();
		Dictionary<string, CalcWordType> dict = new Dictionary<string, CalcWordType>(all.Count());
		foreach(var item in all)
		{
			dict[item.GetName()] = item;
		}

		return dict;
	}

	/// <summary>
	/// Returns all defined calculated word types. Add new ones here!
	/// </summary>
	public static IEnumerable<CalcWordType> GetAll()
	{
		List<CalcWordType> all = new List<CalcWordType>();

		// Predicates receive words that are already cleaned and lower-cased, so they only have to
		// check lower-case letters.
		all.Add(new CalcWordType("wordtype.startmulticonsonant", w => w.Length >= 2 && w[0].IsConsonant() && w[1].IsConsonant()));
		// Groups runs of the same character; for example, "letter" has the run "tt" and matches.
		all.Add(new CalcWordType("wordtype.doubleconsonant", w => w.ClusterBy(c => c).Any(c => c.Count() >= 2 && c.First().IsConsonant())));
		// Matches three or more consonants in a row; for example, "strong" matches on "str".
		all.Add(new CalcWordType("wordtype.consonantcluster", w => w.ClusterBy(c => c.IsConsonant()).Any(c => c.Count() >= 3 && c.First().IsConsonant())));

		return all;
	}

	public static CalcWordType Get(string name)
	{
		// Throws KeyNotFoundException for an unknown name.
		return cache[name];
	}

	/// <summary>
	/// Creates a new CalcWordType. It is recommended that you add new types to <see cref="GetAll"/> to keep track of them.
	/// </summary>
	private CalcWordType(string name, Func<string, bool> predicate)
	{
		this.name = name;
		this.calc = predicate;
	}

	public bool ContainsWord(string word)
	{
		return calc(Word.CleanWord(word).ToLower());
	}

	public string GetName()
	{
		return name;
	}

	public override string ToString()
	{
		return $"WordType={name} (calculated)";
	}
}
