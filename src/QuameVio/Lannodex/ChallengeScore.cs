namespace QuameVio.Lannodex
{
    /// <summary>A player's score on a challenge's board, as the cloud keeps it.</summary>
    public class ChallengeScore
    {
        public string challengeId;
        public string playerId;
        public string playerName;
        public string facebookId;
        public int score;
    }
}
