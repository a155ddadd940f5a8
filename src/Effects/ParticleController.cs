/*
 * Listens on the static PlayParticleAction while enabled. For each call it finds the first list
 * entry with the requested type, moves that entry's one particle system to the point and plays it.
 * A type with no entry does nothing. Since one system serves each type, a later request reuses and
 * moves the same system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Effects
{
    /// <summary>
    /// Moves the particle system set for a type to the given point and plays it.
    /// </summary>
    public class ParticleController : MonoBehaviour
    {
        [Serializable]
        private class ParticleEffect
        {
            [field: SerializeField] public ParticleType GetParticleType { get; private set; }
            [field: SerializeField] public ParticleSystem Particle { get; private set; }
        }

        /// <summary>
        /// This stays null while no ParticleController is enabled, so callers must null-check it
        /// before invoking.
        /// </summary>
        public static Action<Vector3, ParticleType> PlayParticleAction;

        [Header("Particles")]
        [SerializeField] private List<ParticleEffect> particles = new List<ParticleEffect>();

        private void OnEnable()
        {
            PlayParticleAction += PlayParticleReaction;
        }

        private void OnDisable()
        {
            PlayParticleAction -= PlayParticleReaction;
        }

        private void PlayParticleReaction(Vector3 _position, ParticleType _particleType)
        {
            var effect = particles.Find(_particle => _particle.GetParticleType == _particleType);
            if (effect != null)
            {
                effect.Particle.transform.position = _position;
                effect.Particle.Play();
            }
        }
    }
}
