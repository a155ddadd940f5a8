/*
 * While enabled, it serves two static actions. One plays the clip through its own AudioSource; the
 * other plays it at a world point on a temporary source that Unity creates. Both go through
 * GetClip, which returns null when the player's sound setting is off or the type has no entry. A
 * null clip makes either call do nothing.
 */
using System;
using System.Collections.Generic;
using PlayerCode;
using UnityEngine;

namespace SoundManagerCode
{
    /// <summary>
    /// Plays the clip set for a sound type while the player has sound on.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        [Serializable]
        private class SoundClip
        {
            [field: SerializeField] public SoundType GetSoundType { get; private set; }
            [field: SerializeField] public AudioClip Clip { get; private set; }
        }

        /// <summary>
        /// Static, so callers need no reference; it is null while no SoundManager is enabled.
        /// </summary>
        public static Action<SoundType> PlaySomeSoundOnce;
        public static Action<SoundType, Vector3> PlaySomeSoundOnceAtPosition;

        [Header("Storages")]
        [SerializeField] private PlayerStorage playerStorageSO;

        [Header("Components")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private List<SoundClip> soundClips = new List<SoundClip>();

        #region UnityMethods

        private void OnEnable()
        {
            PlaySomeSoundOnce += PlaySoundReaction;
            PlaySomeSoundOnceAtPosition += PlaySoundAtPositionReaction;
        }

        private void OnDisable()
        {
            PlaySomeSoundOnce -= PlaySoundReaction;
            PlaySomeSoundOnceAtPosition -= PlaySoundAtPositionReaction;
        }

        #endregion

        private void PlaySoundReaction(SoundType _soundType)
        {
            var clip = GetClip(_soundType);
            if (clip != null)
            {
                // PlayOneShot lets sounds overlap on the one source instead of cutting each other
                // off.
                audioSource.PlayOneShot(clip);
            }
        }

        private void PlaySoundAtPositionReaction(SoundType _soundType, Vector3 _position)
        {
            var clip = GetClip(_soundType);
            if (clip != null)
            {
                // PlayClipAtPoint uses its own source at the point, so this sound does not use
                // audioSource's settings.
                AudioSource.PlayClipAtPoint(clip, _position);
            }
        }

        // No clip while the sound is off or none is set for the type
        private AudioClip GetClip(SoundType _soundType)
        {
            // The setting is read on every call, so a change takes effect on the next sound; the
            // player must already be loaded.
            if (!playerStorageSO.ConcretePlayer.IsSoundOn)
            {
                return null;
            }

            // The first entry wins for a repeated type, and ?. turns a missing entry into null.
            return soundClips.Find(_sound => _sound.GetSoundType == _soundType)?.Clip;
        }
    }
}
