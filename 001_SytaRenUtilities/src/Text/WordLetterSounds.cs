namespace SytaRen.Utilities.Text
{
    /// <summary>
    /// The letter sounds of one word as the words server sends them: a single text that is kept
    /// as received, so it travels back unchanged.
    /// </summary>
    public class WordLetterSounds
    {
        private readonly string raw;

        public WordLetterSounds(string raw)
        {
            this.raw = raw;
        }

        /// <summary>
        /// The letter sounds in reading order. The server separates them by "|" and spells each
        /// with the letters of the word it stands for, so "sj|o|k" holds "sj", "o" and "k".
        /// </summary>
        public string[] GetLetterSounds()
        {
            return raw.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public override string ToString()
        {
            return raw;
        }
    }
}
