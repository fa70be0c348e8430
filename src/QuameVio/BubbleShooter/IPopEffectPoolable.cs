using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>A pop effect that flies to a target and tells when it is there.</summary>
    public interface IPopEffectPoolable
    {
        event Action EffectReachedTarget;

        void InitTarget(Transform targetTransform);
    }
}
