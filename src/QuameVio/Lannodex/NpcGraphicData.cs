using System;

namespace QuameVio.Lannodex
{
    /// <summary>Resources paths of a kind of item's animator and journal portrait.</summary>
    [Serializable]
    public class NpcGraphicData
    {
        public string AnimatorFilePath;
        public string graphicResourcePath;
    }
}
