using System;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// What the characters and the decorations of the collection share: name, tiles, model, and
    /// whether a mission's rainbow chest may give it.
    /// </summary>
    [Serializable]
    public class BasePlaceableData
    {
        public string id;
        public string nameLocalizationId;
        public int2 tileSize = new int2(1);
        public ModelData modelData;
        public bool isRainbowChestable;
    }
}
