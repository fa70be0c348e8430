/*
 * Checks the friends leaderboard and sending hearts. Home sets up a player at completed index 12
 * and, when signed in, stores facebook id 1001 in the save and the access token in PlayerPrefs.
 * facebook.json lists two friends, 2002 and 3003, whose cloud records put them at completed
 * indices 40 and 3. Collection builds that home and taps Play into the collection; the caller
 * disposes the session.
 */
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class FriendsTests
    {
        /// <summary>A player signed in as 1001, or not, with two friends whose records are in the cloud.</summary>
        private static void Home(string home, bool isSignedIn)
        {
            // earnedFacebookIncent is set with the id, so signing in here grants no reward popup.
            Session.ReturningPlayer(12, "\"completedFtues\": [\"lannodex_initial_ftue_play_button\"], \"shopFTUEPopupShown\": true, \"hasSeenQuestFtue\": true" +
                (isSignedIn ? ", \"facebookId\": \"1001\", \"earnedFacebookIncent\": true" : string.Empty))(home);
            if (isSignedIn)
            {
                // This prefs file, holding the token, is what makes the session start signed in as
                // 1001.
                File.WriteAllText(Path.Combine(home, "device", "PlayerPrefs.json"), "{\"CoppaCompliance.age\": 30, \"FB.accessToken\": \"1001\"}");
            }
            // Written signed in or not, so a sign-in started from the board finds a user and its
            // friends.
            File.WriteAllText(Path.Combine(home, "facebook.json"), "{\"id\": \"1001\", \"friends\": [{\"id\": \"2002\", \"name\": \"Bob\"}, {\"id\": \"3003\", \"name\": \"Cy\"}]}");
            Directory.CreateDirectory(Path.Combine(home, "cloud", "players"));
            File.WriteAllText(Path.Combine(home, "cloud", "players", "p2.json"), "{\"playerId\": \"p2\", \"facebookId\": \"2002\", \"highestLevelCompletedIndex\": 40}");
            File.WriteAllText(Path.Combine(home, "cloud", "players", "p3.json"), "{\"playerId\": \"p3\", \"facebookId\": \"3003\", \"highestLevelCompletedIndex\": 3}");
        }

        private static Session Collection(bool isSignedIn)
        {
            var session = new Session(home => Home(home, isSignedIn));
            session.Run("tap playButton");
            session.Run("wait 1");
            return session;
        }

        [Fact]
        public void FriendsRankByLevelAndAHeartFromTheCardIsTheirsForTheDay()
        {
            using (Session session = Collection(true))
            {
                session.Run("tap friendsButton");
                session.Run("wait 1");
                string board = session.Run("screen");
                // Rows are ordered by level, shown as completed index plus one: index 40 gives 41
                // for the top friend, the player's index 12 gives 13, and the friend at index 3
                // ranks third.
                Assert.Matches("rankText text=\"1\"\\s+nameText text=\"Bob\"\\s+levelText text=\"41\"", board);
                Assert.Matches("rankText text=\"2\"\\s+nameText text=\"You\"\\s+levelText text=\"13\"", board);
                Assert.Matches("rankText text=\"3\"\\s+nameText text=\"Cy\"", board);
                // The first card is the top-ranked friend; the heart sent from it takes that
                // friend off the send list, while the other friend stays.
                session.Run("tap leaderboardItemParent/LeaderboardItem(Clone)/button");
                session.Run("wait 1");
                Assert.Contains("Bob", session.Active("userName"));
                session.Run("tap heartButton");
                session.Run("tap LannodexLeaderboardUserInfoPopup/closeButton");
                session.Run("wait 1");
                Assert.NotNull(session.Active("LannodexLeaderboardPopup"));
                session.Run("tap LannodexLeaderboardPopup/closeButton");
                session.Run("wait 1");
                session.Run("tap sendLivesRequestButton");
                session.Run("wait 1");
                string sendList = session.Run("screen");
                Assert.DoesNotContain("Bob", sendList);
                Assert.Contains("playerName text=\"Cy\"", sendList);
            }
        }

        [Fact]
        public void AFriendUntickedAfterSelectAllGetsNoHeart()
        {
            using (Session session = Collection(true))
            {
                session.Run("tap sendLivesRequestButton");
                session.Run("wait 1");
                // Select all ticks both friends, then tapping the first item's toggle unticks it,
                // so only the second friend gets a heart.
                session.Run("tap selectAllToggle");
                session.Run("tap sendLivesGrid/SendLivesItem(Clone)/toggleItem");
                session.Run("tap sendLivesButton");
                session.Run("wait 1");
                Assert.Null(session.Active("SendLivesPopup"));
                session.Run("tap sendLivesRequestButton");
                session.Run("wait 1");
                // The unticked friend is still offered and the one who got a heart is gone.
                string sendList = session.Run("screen");
                Assert.Contains("playerName text=\"Bob\"", sendList);
                Assert.DoesNotContain("Cy", sendList);
            }
        }

        [Fact]
        public void SignedOutTheBoardAsksForFacebookAndASignInFillsIt()
        {
            using (Session session = Collection(false))
            {
                session.Run("tap friendsButton");
                session.Run("wait 1");
                // Signed out, the board shows the connect prompt and no rows; signing in from it
                // fills the board, with the top friend ranked 1.
                Assert.Contains("Connect to Facebook!", session.Active("messageText"));
                Assert.Null(session.Active("LeaderboardItem(Clone)"));
                session.Run("tap LannodexLeaderboardPopup/facebookButton");
                session.Run("wait 1");
                session.Run("tap FacebookLoginRewardPopup/closeButton");
                session.Run("wait 1");
                Assert.Matches("rankText text=\"1\"\\s+nameText text=\"Bob\"", session.Run("screen"));
            }
        }
    }
}
