/*
 * Checks the Facebook login: a coin reward granted once, the save stored in the cloud under the
 * facebook id, a login from the no-hearts popup, and cancelled logins. A facebook.json file in the
 * session home supplies the user; without it the login is cancelled. Results are read from
 * PlayerData, from the cloud players folder and from the device's PlayerPrefs.json.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lannodex.Tests
{
    public class FacebookTests
    {
        /// <summary>
        /// A completed-index-5 player with user id 1001 and no friends.
        /// </summary>
        private static void SignedInUser(string home)
        {
            Session.ReturningPlayer(5)(home);
            File.WriteAllText(Path.Combine(home, "facebook.json"), "{\"id\": \"1001\", \"name\": \"Ada Tester\", \"friends\": []}");
        }

        [Fact]
        public void ALoginGrantsTheRewardOnceMovesTheSaveToTheFacebookIdAndGoesOn()
        {
            using (var session = new Session(SignedInUser))
            {
                session.Run("tap facebookButton");
                session.Run("wait 1");
                // Falls back to the whole screen dump, so a failing assert shows what was there
                // instead.
                Assert.Contains("x250", session.Active("FacebookLoginRewardPopup/coinQuantityText") ?? session.Run("screen"));
                session.Run("tap closeButton");
                session.Run("wait 1");
                Assert.StartsWith("scene: Collection", session.Run("screen"));
                // 750 is the 500 starter coins plus the 250 login reward.
                Assert.Equal(750, (int)session.PlayerData.GetCoins());
                JObject cloud = JObject.Parse(File.ReadAllText(Path.Combine(session.Home, "cloud", "players", "1001.json")));
                Assert.True((bool)cloud["earnedFacebookIncent"]);

                // Signed out again, a second login syncs the same record and grants nothing more.
                JObject prefs = JObject.Parse(File.ReadAllText(Path.Combine(session.Home, "device", "PlayerPrefs.json")));
                // Without the token, the copied home starts signed out, while its save and the
                // cloud record still carry the earned reward.
                prefs.Remove("FB.accessToken");
                string home = session.Home;
                using (var next = new Session(h =>
                {
                    // The prefs file is written after the copy; otherwise the copy would bring the
                    // token back.
                    Session.CopyOf(home)(h);
                    File.WriteAllText(Path.Combine(h, "device", "PlayerPrefs.json"), prefs.ToString());
                }))
                {
                    next.Run("tap facebookButton");
                    next.Run("wait 1");
                    Assert.Null(next.Active("FacebookLoginRewardPopup"));
                    Assert.Equal(750, (int)next.PlayerData.GetCoins());
                    Assert.StartsWith("scene: Collection", next.Run("screen"));
                }
            }
        }

        [Fact]
        public void TheCollectionsNoHeartsPopupSignsInAndGrantsTheRewardOnce()
        {
            using (Session session = CollectionTests.Collection(12, LoseTests.NoHeartsSave))
            {
                // The user file appears only after the session started, so this login comes from
                // the popup, not from the title.
                File.WriteAllText(Path.Combine(session.Home, "facebook.json"), "{\"id\": \"1001\"}");
                session.Run("tap playButton");
                session.Run("tap NoHeartsPopup/facebookButton");
                session.Run("wait 1");
                session.Run("tap FacebookLoginRewardPopup/closeButton");
                session.Run("wait 1");
                Assert.True((bool)session.PlayerData.earnedFacebookIncent);
                // The same 500 plus 250, and the no-hearts popup has closed.
                Assert.Equal(750, (int)session.PlayerData.GetCoins());
                Assert.Null(session.Active("NoHeartsPopup"));
            }
        }

        [Fact]
        public void WithoutAFacebookUserTheLoginIsCancelledAndTheTitleIsBack()
        {
            // No facebook.json is written, so there is no user to sign in.
            using (var session = new Session(Session.ReturningPlayer(5)))
            {
                session.Run("tap facebookButton");
                session.Run("wait 1");
                Assert.NotNull(session.Active("playButton"));
                Assert.NotNull(session.Active("facebookButton"));
                Assert.DoesNotContain("asked for", session.Run("screen"));
            }
        }

        [Fact]
        public void ALoginAfterACancelledOneGoesOnOnlyOnce()
        {
            using (var session = new Session(Session.ReturningPlayer(5)))
            {
                session.Run("tap facebookButton");
                session.Run("wait 1");
                // The first tap has already been cancelled; only now is the user there, so the
                // second tap signs in and goes to the collection once.
                File.WriteAllText(Path.Combine(session.Home, "facebook.json"), "{\"id\": \"1001\"}");
                session.Run("tap facebookButton");
                session.Run("wait 1");
                session.Run("tap closeButton");
                session.Run("wait 1");
                Assert.StartsWith("scene: Collection", session.Run("screen"));
                // This home's CDN serves no quest databases, and the quest services say so.
                Assert.Empty(session.Errors.FindAll(e => !e.Contains("PinnedQuestsDatabase.json") && !e.Contains("Download failed")));
            }
        }
    }
}
