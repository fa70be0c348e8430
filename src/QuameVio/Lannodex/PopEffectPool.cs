/*
 * Reuses pop effects through a free stack. Spawn pops a parked effect or, when the stack is empty,
 * instantiates the prefab under this object. It then places, activates and aims the effect at the
 * target. When the effect raises EffectReachedTarget, its handler unhooks itself and Despawn
 * deactivates the effect and pushes it back for the next Spawn.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The pop effects a level reuses: each flies from a popped bubble to its target, then waits here again.</summary>
    public class PopEffectPool : MonoBehaviour
    {
        [SerializeField] private MivilinGenericPopEffectPoolable m_popEffectPrefab;

        private readonly Stack<MivilinGenericPopEffectPoolable> m_free = new Stack<MivilinGenericPopEffectPoolable>();

        public void Spawn(Vector3 position, Transform target)
        {
            MivilinGenericPopEffectPoolable effect = m_free.Count > 0 ? m_free.Pop() : Instantiate(m_popEffectPrefab, transform);
            effect.transform.position = position;
            effect.gameObject.SetActive(true);
            effect.OnSpawn();
            // The handler is declared before it is assigned so the lambda can remove itself. Left
            // subscribed, a reused effect would despawn again through an old handler and be pushed
            // onto the stack twice.
            System.Action reached = null;
            reached = () =>
            {
                effect.EffectReachedTarget -= reached;
                Despawn(effect);
            };
            effect.EffectReachedTarget += reached;
            effect.InitTarget(target);
        }

        private void Despawn(MivilinGenericPopEffectPoolable effect)
        {
            effect.OnDespawn();
            effect.gameObject.SetActive(false);
            m_free.Push(effect);
        }
    }
}
