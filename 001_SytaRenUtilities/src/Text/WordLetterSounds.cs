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

        public override string ToString()
        {
            return raw;
        }
    }
}
