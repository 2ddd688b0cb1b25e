/*
 * Plays one AudioClip at a time through a serialized AudioSource and can run a callback once the
 * clip's length plus a delay has passed, using MonoBehaviour.Invoke as the timer. Starting a new
 * clip stops the current one and cancels any pending callback. IsPlaying stays true while that
 * timer is pending, even after the audio itself has ended.
 */
using System;
using UnityEngine;

namespace SytaRen.Audio
{
    public class AudioClipController : MonoBehaviour
    {
        [SerializeField] private AudioSource player = null;
        private Action onComplete = null;

        public float Volume
        {
            get
            {
                return player.volume;
            }
            set
            {
                player.volume = value;
            }
        }

        public AudioSource AudioSource
        {
            get
            {
                return player;
            }
        }

        void Start()
        {
        }

        void Update()
        {

        }



        /// <summary>
        /// A null clip gives a length of 0, so the callback fires after delayAfter alone.
        /// </summary>
        public void PlayClip(AudioClip clip, Action onComplete = null, float delayAfter = 0f)
        {
            if (IsPlaying())
            {
                StopPlaying();
            }
            float length = 0f;
            player.clip = clip;
            if (clip != null)
            {
                length = clip.length;
            }
            if (onComplete != null)
            {
                this.onComplete = onComplete;
                Invoke("RunOnComplete", length + delayAfter);
            }
            else
            {
                this.onComplete = null;
            }
            player.Play();
        }

        public void StopPlaying()
        {
            player.Stop();
            CancelInvoke();
            onComplete = null;
        }

        public bool IsPlaying()
        {
            return (IsInvoking() || player.isPlaying);
        }

        private void RunOnComplete()
        {
            player.clip = null;
            if (onComplete != null)
            {
                // The field is cleared before the call, so a callback that starts another clip
                // keeps the new callback that PlayClip stored.
                var temp = onComplete;
                onComplete = null;
                temp();
            }
        }
    }
}
