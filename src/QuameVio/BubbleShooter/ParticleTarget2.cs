/*
 * Moves its object towards TargetAlt by at most m_speed units each second, then turns itself off
 * and raises ParticleReachedTarget; Init leaves it running only when a target is set.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>Moves its object to a target at a steady speed, then tells it arrived and stops.</summary>
    public class ParticleTarget2 : MonoBehaviour
    {
        [SerializeField] private float m_speed = 15f;

        public Transform TargetAlt { get; set; }

        public event Action ParticleReachedTarget;

        public void Init()
        {
            enabled = TargetAlt != null;
        }

        private void Update()
        {
            if (TargetAlt == null)
            {
                return;
            }
            transform.position = Vector3.MoveTowards(transform.position, TargetAlt.position, m_speed * Time.deltaTime);
            // MoveTowards returns the target itself once it is within one step, so this test does
            // end the move.
            if (transform.position == TargetAlt.position)
            {
                enabled = false;
                ParticleReachedTarget?.Invoke();
            }
        }
    }
}
