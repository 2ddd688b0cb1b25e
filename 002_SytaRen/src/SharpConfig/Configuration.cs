using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SharpConfig
{
	/// <summary>
	/// A configuration file of named sections, each holding named settings:
	/// <c>[Section]</c> lines start a section, <c>Name = Value</c> lines add a setting to it, and a
	/// comment symbol starts a comment that runs to the end of the line.
	/// </summary>
	public class Configuration : IEnumerable<Section>
	{
		/// <summary>
		/// The characters that start a comment. The first one is used for new comments.
		/// </summary>
		public static char[] ValidCommentChars = { '#', ';' };

		private readonly List<Section> sections = new List<Section>();

		/// <summary>
		/// Gets the section with the given name; a section that does not exist yet is added.
		/// </summary>
		public Section this[string name]
		{
			get
			{
				var section = sections.FirstOrDefault(s => s.Name == name);
				if(section == null)
				{
					section = new Section(name);
					sections.Add(section);
				}
				return section;
			}
		}

		public bool Contains(string sectionName)
		{
			return sections.Any(s => s.Name == sectionName);
		}

		/// <summary>
		/// Reads a configuration file. A missing file throws <see cref="FileNotFoundException"/>.
		/// </summary>
		public static Configuration LoadFromFile(string filename)
		{
			return LoadFromString(File.ReadAllText(filename, Encoding.UTF8));
		}

		public static Configuration LoadFromString(string source)
		{
			var config = new Configuration();
			Section current = null;
			var lines = source.Split('\n');
			for(int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if(line.Length == 0 || ValidCommentChars.Contains(line[0]))
					continue;

				if(line[0] == '[')
				{
					int end = line.IndexOf(']');
					if(end < 0)
						throw new FormatException($"Line {i + 1}: section name has no closing ']'.");
					current = config[line.Substring(1, end - 1).Trim()];
					continue;
				}

				int equals = line.IndexOf('=');
				if(equals <= 0)
					throw new FormatException($"Line {i + 1}: setting has no name or no '='.");
				if(current == null)
					current = config[string.Empty];

				var setting = current[line.Substring(0, equals).Trim()];
				ParseValue(line.Substring(equals + 1), setting);
			}
			return config;
		}

		/// <summary>
		/// Splits "value # comment" into the setting's value and comment; a quoted value keeps
		/// comment symbols and surrounding spaces.
		/// </summary>
		private static void ParseValue(string text, Setting setting)
		{
			text = text.Trim();
			string value;
			string rest;
			if(text.StartsWith("\""))
			{
				int close = text.IndexOf('"', 1);
				if(close < 0)
					close = text.Length;
				value = text.Substring(1, close - 1);
				rest = close < text.Length ? text.Substring(close + 1) : string.Empty;
			}
			else
			{
				int commentAt = text.IndexOfAny(ValidCommentChars);
				value = (commentAt < 0 ? text : text.Substring(0, commentAt)).Trim();
				rest = commentAt < 0 ? string.Empty : text.Substring(commentAt);
			}

			setting.StringValue = value;
			rest = rest.Trim();
			if(rest.Length > 0 && ValidCommentChars.Contains(rest[0]))
				setting.Comment = new Comment(rest.Substring(1).Trim(), rest[0]);
		}

		public void SaveToFile(string filename)
		{
			File.WriteAllText(filename, ToString(), new UTF8Encoding(false));
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			foreach(var section in sections)
			{
				if(section.Name.Length > 0)
					builder.Append('[').Append(section.Name).Append("]\n");
				foreach(var setting in section)
					builder.Append(setting).Append('\n');
				builder.Append('\n');
			}
			return builder.ToString();
		}

		public IEnumerator<Section> GetEnumerator()
		{
			return sections.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
