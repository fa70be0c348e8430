namespace Sony
{
    /// <summary>The log of the game's service layer.</summary>
    public static class SonyLog
    {
        public static void Log(object context, string message)
        {
            LogIt.Log(context, message);
        }
    }
}
