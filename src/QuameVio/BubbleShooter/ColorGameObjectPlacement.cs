using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>A piece of bubble art and where it is placed.</summary>
    [Serializable]
    public class ColorGameObjectPlacement
    {
        public GameObject gameObject;
        public ArtPlacement placement;
    }
}
