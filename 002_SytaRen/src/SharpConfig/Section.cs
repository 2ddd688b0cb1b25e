using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SharpConfig
{
	/// <summary>
	/// A named group of settings in a <see cref="Configuration"/>.
	/// </summary>
	public class Section : IEnumerable<Setting>
	{
		private readonly List<Setting> settings = new List<Setting>();

		public string Name { get; }

		public Section(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Gets the setting with the given name; a setting that does not exist yet is added with
		/// an empty value.
		/// </summary>
		public Setting this[string name]
		{
			get
			{
				var setting = settings.FirstOrDefault(s => s.Name == name);
				if(setting == null)
				{
					setting = new Setting(name);
					settings.Add(setting);
				}
				return setting;
			}
		}

		public bool Contains(string settingName)
		{
			return settings.Any(s => s.Name == settingName);
		}

		public IEnumerator<Setting> GetEnumerator()
		{
			return settings.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
