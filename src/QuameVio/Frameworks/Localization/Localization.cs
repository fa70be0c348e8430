namespace QuameVio.Frameworks.Localization
{
    /// <summary>
    /// The game's texts in the player's language.
    /// </summary>
    public static class Localization
    {
        private static string s_language = "en";

        public static string GetLanguage()
        {
            return s_language;
        }
    }
}
