using System.Collections.Generic;
using SytaRen.TransferModel.Planning;

namespace SytaRen.Help
{
    /// <summary>
    /// A reading help the student can turn on while reading. Subclasses name their help type, text
    /// key and icon, and may change how a word is shown.
    /// </summary>
    public abstract class ReadingHelp
    {
        public abstract ReadingHelpType GetHelpType();

        /// <summary>
        /// Language key of the help's name.
        /// </summary>
        public abstract string GetName();

        public abstract string GetSpriteName();

        public virtual bool IsVisual()
        {
            return false;
        }

        /// <summary>
        /// Whether the helps this one needs are among the enabled ones.
        /// </summary>
        public virtual bool DependencySatisfied(IEnumerable<ReadingHelpType> enabledIds)
        {
            return true;
        }

        /// <summary>
        /// The helps that must be enabled as well before this one can be used.
        /// </summary>
        public virtual IEnumerable<ReadingHelpType> ToBeSatisfied(IEnumerable<ReadingHelpType> enabledIds)
        {
            return new ReadingHelpType[0];
        }

        /// <summary>
        /// Hands the word as the help shows it to the callback. The default leaves it unchanged.
        /// </summary>
        public virtual void TransformWord(string word, string lan, System.Action<string> callback)
        {
            callback.Invoke(word);
        }
    }
}
