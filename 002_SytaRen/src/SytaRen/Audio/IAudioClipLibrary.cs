namespace SytaRen.Audio
{
    /// <summary>
    /// Finds the sound clips of letter sounds.
    /// </summary>
    public interface IAudioClipLibrary
    {
        /// <summary>
        /// The resource path of a letter sound's clip.
        /// </summary>
        string GetLetterSoundPath(string letterSound);
    }
}
