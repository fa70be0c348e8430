using System;

namespace QuameVio.Lannodex.Collection
{
    /// <summary>A location of the collection: its id, its name's text id, the level that unlocks it, its thumbnail.</summary>
    [Serializable]
    public struct CollectionLocationData
    {
        public string Id;
        public string NameLocalizationId;
        public int RequiredLevelNumber;
        public string ThumbnailFilename;
    }
}
