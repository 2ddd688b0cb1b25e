using System.Collections.Generic;

namespace GuiWizard
{
    /// <summary>
    /// One step of a wizard: components in the middle column, top to bottom in the order they
    /// are added, and side components in the left and right columns. Every component has a tag,
    /// unique within the wizard.
    /// </summary>
    public class WizardTab
    {
        public enum Position
        {
            Left,
            Right
        }

        /// <summary>
        /// A component to be made for the tab.
        /// </summary>
        public class Entry
        {
            public string Tag { get; set; }
            public WizComponentType Type { get; set; }
            /// <summary>
            /// The side column, or null for the middle column.
            /// </summary>
            public Position? Side { get; set; }
            /// <summary>
            /// The tag of the component this one sits beside, in the same row, or null.
            /// </summary>
            public string NextTo { get; set; }
        }

        /// <summary>
        /// A switch between options; each option shows one component of the tab (or none) and
        /// hides the ones of the other options.
        /// </summary>
        public class SwitchEntry : Entry
        {
            public SwitchEntry(int count)
            {
                ComponentRefs = new string[count];
            }

            /// <summary>
            /// The tag of the component shown by each option; null shows none.
            /// </summary>
            public string[] ComponentRefs { get; private set; }

            public void AddComponentRef(int index, string tag)
            {
                ComponentRefs[index] = tag;
            }
        }

        private readonly List<Entry> entries = new List<Entry>();

        public WizardTab(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }

        public IList<Entry> Entries
        {
            get { return entries; }
        }

        public void AddComponent(string tag, WizComponentType type)
        {
            entries.Add(new Entry { Tag = tag, Type = type });
        }

        public void AddComponentNextTo(string nextToTag, string tag, WizComponentType type)
        {
            entries.Add(new Entry { Tag = tag, Type = type, NextTo = nextToTag });
        }

        public void AddSideComponent(Position side, string tag, WizComponentType type)
        {
            entries.Add(new Entry { Tag = tag, Type = type, Side = side });
        }

        public SwitchEntry AddSwitch(string tag, int count)
        {
            var entry = new SwitchEntry(count) { Tag = tag };
            entries.Add(entry);
            return entry;
        }
    }
}
