using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>A particle effect kept in a pool: it plays when taken out and stops when put back.</summary>
    public class ParticleEffectPoolable : MonoBehaviour
    {
        [SerializeField] private ParticleSystem m_particleSystem;

        public virtual void OnSpawn()
        {
            m_particleSystem.Play(true);
        }

        public virtual void OnDespawn()
        {
            m_particleSystem.Stop(true);
        }
    }
}
