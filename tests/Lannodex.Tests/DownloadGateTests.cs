/*
 * Checks that a player past level 99 cannot go on until the level files it needs are in the cdn
 * folder. Play first offers the internet popup. Closing it shows a loading bar that fills as files
 * appear and offers its ok button only when all are there. The home starts with only
 * Levels100.json, and the test writes Levels200.json while the session runs.
 */
using System.IO;
using Xunit;

namespace Lannodex.Tests
{
    public class DownloadGateTests
    {
        [Fact]
        public void FromLevel99PlayWaitsForTheEssentialFilesThenGoesOn()
        {
            using (var session = new Session(home =>
            {
                // Completed index 120 puts the next level beyond the first file's hundred levels,
                // so both files are needed.
                Session.ReturningPlayer(120)(home);
                Directory.CreateDirectory(Path.Combine(home, "cdn"));
                File.WriteAllText(Path.Combine(home, "cdn", "Levels100.json"), "{}");
            }))
            {
                session.Run("tap playButton");
                Assert.NotNull(session.Active("ConnectToInternetPopup"));
                session.Run("tap closeButton");
                session.Run("wait 5");
                Assert.NotNull(session.Active("LoadingBarPopup"));
                Assert.Null(session.Active("okButton"));
                // One of the two files is present, so the bar is half full and the ok button is
                // not yet shown.
                Assert.Contains("fill=0.50", session.Active("fillImage"));

                // The file is written into the running session's home; after the wait the gate
                // sees it and shows okButton.
                File.WriteAllText(Path.Combine(session.Home, "cdn", "Levels200.json"), "{}");
                session.Run("wait 5");
                session.Run("tap okButton");
                session.Run("wait 1");
                Assert.Null(session.Active("LoadingBarPopup"));
                Assert.StartsWith("scene: Collection", session.Run("screen"));
            }
        }
    }
}
