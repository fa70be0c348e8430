using System;

namespace QuameVio.Lannodex
{
    /// <summary>How a placed item's model is built: a prefab from a bundle, or a Spine skeleton.</summary>
    [Serializable]
    public struct ModelData
    {
        public bool usePrefab;
        public string prefabName;
        public NpcGender gender;
        public SpineAnimationData spineAnimationData;
    }

    [Serializable]
    public struct SpineAnimationData
    {
        public string textureAtlasName;
        public string skinName;
        public float modelScale;
    }
}
