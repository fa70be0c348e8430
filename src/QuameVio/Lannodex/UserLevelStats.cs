namespace QuameVio.Lannodex
{
    /// <summary>
    /// What the player did in the current level, for analytics.
    /// </summary>
    public static class UserLevelStats
    {
        public static int currencySpentSoft;
    }
}
