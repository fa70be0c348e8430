/*
 * Checks cheat-menu commands reached from the collection: looking up a cloud player record by
 * player id or by facebook id, and filling the running challenge's board. Collection reuses
 * ChallengeTests.Downloaded, writes a record for player p2 into the cloud players folder, then
 * taps Play.
 */
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class DebugToolsTests
    {
        /// <summary>A player in the collection, with a challenge running and another player's record in the cloud.</summary>
        private static Session Collection()
        {
            Session session = ChallengeTests.Downloaded();
            Directory.CreateDirectory(Path.Combine(session.Home, "cloud", "players"));
            File.WriteAllText(Path.Combine(session.Home, "cloud", "players", "p2.json"), "{\"playerId\": \"p2\", \"facebookId\": \"2002\", \"highestLevelCompletedIndex\": 40}");
            session.Run("tap playButton");
            session.Run("wait 1");
            return session;
        }

        [Fact]
        public void TheLookupPrintsASaveByPlayerIdOrFacebookIdOrSaysNotSuccessful()
        {
            using (Session session = Collection())
            {
                // Each lookup reads the id typed into idInputField, so the field is typed before
                // the menu command runs.
                session.Run("type idInputField p2");
                session.Run("menu Cheats LookupViaPlayerId");
                Assert.Contains("\"highestLevelCompletedIndex\": 40", session.Run("screen"));
                session.Run("type idInputField 2002");
                session.Run("menu Cheats LookupViaFacebookId");
                Assert.Contains("\"playerId\": \"p2\"", session.Run("screen"));
                // An id with no record leaves the printed save out and puts "Not successful." in
                // outputText.
                session.Run("type idInputField nobody");
                session.Run("menu Cheats LookupViaPlayerId");
                Assert.Contains("Not successful.", session.Active("outputText"));
            }
        }

        [Fact]
        public void TheCheatFillsTheRunningChallengesBoard()
        {
            using (Session session = Collection())
            {
                session.Run("menu Cheats AddPlayers");
                // Board files are named by challenge id, an underscore and the player id, so
                // "now_*" counts the running challenge's entries. Downloaded already wrote 2 of
                // them, so at least 203 means the cheat added 201 or more.
                Assert.True(Directory.GetFiles(Path.Combine(session.Home, "cloud", "challengeScores"), "now_*").Length >= 203);
            }
        }
    }
}
