/*
 * Maps letter-sound names to resource paths from a tab-separated text asset and loads AudioClips
 * from Resources, caching each successful load by path. The mapping is built once in Awake.
 * GetLetterSoundPath calls Awake itself, so it works even if it runs before Unity has woken the
 * component.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SytaRen.Utilities.Extensions;
using UnityEngine;

namespace SytaRen.Audio
{
    public class AudioClipLibrary : MonoBehaviour, IAudioClipLibrary
    {
        [SerializeField] private TextAsset soundFileMapping = null;
        private Dictionary<string, AudioClip> clipCache;
        private Dictionary<string, string> dictSoundFile;

        void Awake()
        {
            if (!isAwake)
            {
                clipCache = new Dictionary<string, AudioClip>();
                // Skips the header row. The first column is the key, and the second is a file name
                // whose extension is dropped; DistinctBy removes repeated keys before
                // ToDictionary.
                dictSoundFile = soundFileMapping.text.Split('\n').Skip(1).Select(l => l.Split('\t'))
                    .DistinctBy(l => l.First()).ToDictionary(l => l[0],
                        l => Path.GetFileNameWithoutExtension(l[1].Trim()));
                isAwake = true;
            }
        }

        void Start()
        {
        }

        void Update()
        {

        }

        private bool isAwake = false;

        public string GetLetterSoundPath(string letterSound)
        {
            Awake();
            return string.Format("Audio/LetterSounds/{0}", dictSoundFile.TryGetWithDefault(letterSound, string.Empty));
        }

        public AudioClip GetSoundClip(string path)
        {
            if (!clipCache.ContainsKey(path))
            {
                var clip = Resources.Load<AudioClip>(path);
                if (clip == null)
                {
                    Debug.LogWarningFormat("No sound found for path '{0}'", path);
                }
                else
                {
                    clipCache.Add(path, clip);
                }
            }
            // Failed loads are not cached, so a missing path is retried and warned about again on
            // every call.
            return clipCache.ContainsKey(path) ? clipCache[path] : null;
        }
    }
}
