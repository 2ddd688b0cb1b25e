// Stand-in for the Unity engine (plain, headless): a text or binary file from Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        /// <summary>A text asset made at run time.</summary>
        public TextAsset(string text) : this("", Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        /// <summary>The bytes read as UTF-8, without a byte order mark.</summary>
        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }
}
