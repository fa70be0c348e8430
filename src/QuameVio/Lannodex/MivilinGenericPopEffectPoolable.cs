/*
 * Pooled pop particle effect that, once InitTarget gives it a transform, steers its particles
 * there through ParticleTarget2 and raises EffectReachedTarget when they arrive, dropping its
 * handler on arrival or despawn.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
  public class MivilinGenericPopEffectPoolable : ParticleEffectPoolable, IPopEffectPoolable
  {
    [SerializeField]
    private ParticleSystem m_parentParticleSystem;
    [SerializeField]
    private ParticleTarget2 m_particleTarget;

    public event System.Action EffectReachedTarget;

    public void InitTarget(Transform targetTransform)
    {
      // Subscribing here and unsubscribing in ReachedTarget or OnDespawn means each InitTarget
      // raises EffectReachedTarget at most once.
      m_particleTarget.TargetAlt = targetTransform;
      m_particleTarget.enabled = true;
      m_particleTarget.Init();
      m_particleTarget.ParticleReachedTarget += ReachedTarget;
    }

    public override void OnDespawn()
    {
      base.OnDespawn();

      // Disabling the target and unsubscribing here keeps a reused pooled instance from reporting
      // arrival for a target from an earlier spawn.
      m_particleTarget.enabled = false;
      m_particleTarget.ParticleReachedTarget -= ReachedTarget;
    }

    private void ReachedTarget()
    {
      if (EffectReachedTarget != null)
      {
        EffectReachedTarget();
      }

      m_particleTarget.ParticleReachedTarget -= ReachedTarget;
    }
  }
}
