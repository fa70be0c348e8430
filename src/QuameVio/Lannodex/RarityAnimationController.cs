namespace QuameVio.Lannodex
{
    /// <summary>The suffix of a character id that names the art of its back.</summary>
    public static class RarityAnimationController
    {
        public const string BACK = "_Back";
    }
}
