using UnityEngine;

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

        /// <summary>
        /// The clip at a resource path, or null if there is none.
        /// </summary>
        AudioClip GetSoundClip(string path);
    }
}
