using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SharpConfig
{
	/// <summary>
	/// A named value in a <see cref="Section"/>, kept as the string written in the file. Arrays are
	/// written as <c>{a,b,c}</c>; numbers use the invariant culture.
	/// </summary>
	public class Setting
	{
		public string Name { get; }

		public string StringValue { get; set; }

		/// <summary>
		/// The comment written behind the value, or null.
		/// </summary>
		public Comment? Comment { get; set; }

		public Setting(string name)
		{
			Name = name;
			StringValue = string.Empty;
		}

		public void SetValue<T>(T value)
		{
			if(value is IEnumerable list && !(value is string))
				StringValue = "{" + string.Join(",", list.Cast<object>().Select(ToText)) + "}";
			else
				StringValue = ToText(value);
		}

		/// <summary>
		/// Converts the value to T. An empty value gives default(T); a value that cannot be
		/// converted throws <see cref="SettingValueCastException"/>.
		/// </summary>
		public T GetValue<T>()
		{
			return (T)Convert(StringValue, typeof(T));
		}

		/// <summary>
		/// Converts each element of an array value (<c>{a,b}</c>, braces optional) to T. An empty
		/// value gives null.
		/// </summary>
		public T[] GetValueArray<T>()
		{
			string text = StringValue?.Trim() ?? string.Empty;
			if(text.StartsWith("{") && text.EndsWith("}"))
				text = text.Substring(1, text.Length - 2).Trim();
			if(text.Length == 0)
				return null;
			return text.Split(',').Select(e => (T)Convert(e.Trim(), typeof(T))).ToArray();
		}

		private static object Convert(string text, Type destType)
		{
			if(destType == typeof(string))
				return text;
			if(string.IsNullOrEmpty(text))
				return destType.IsValueType ? Activator.CreateInstance(destType) : null;
			try
			{
				if(destType.IsEnum)
					return Enum.Parse(destType, text, true);
				return TypeDescriptor.GetConverter(destType).ConvertFromString(null, CultureInfo.InvariantCulture, text);
			}
			catch(Exception e)
			{
				throw new SettingValueCastException(text, destType, e);
			}
		}

		private static string ToText(object value)
		{
			if(value == null)
				return string.Empty;
			if(value is IFormattable formattable)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		public override string ToString()
		{
			string value = StringValue ?? string.Empty;
			// Quoted when the value would otherwise lose a comment symbol or its outer spaces.
			if(value.IndexOfAny(Configuration.ValidCommentChars) >= 0 || value.Trim() != value || value.StartsWith("\""))
				value = "\"" + value + "\"";
			string line = $"{Name} = {value}";
			return Comment.HasValue ? $"{line} {Comment.Value}" : line;
		}
	}
}
