/*
 * Tests the title flow: the splash and age gate on a new save, the consent and Facebook choices
 * driven by the typed age and the current culture, and the Escape exit popup. The culture test
 * sets the process's CurrentCulture and restores it in finally, so later tests keep the previous
 * culture even if an assertion fails.
 */
using System.Globalization;
using Xunit;

namespace Lannodex.Tests
{
    public class TitleTests
    {
        [Fact]
        public void ANewSaveShowsTheSplashAndTheAgeGateThenPlayStartsLevelZero()
        {
            using (var session = new Session())
            {
                Assert.NotNull(session.Active("spaSplash"));
                Assert.NotNull(session.Active("AgeGatePopup"));
                // After wait 2 the splash is gone, while the age gate stays until it is confirmed.
                session.Run("wait 2");
                Assert.Null(session.Active("spaSplash"));

                session.Run("type ageInput 30");
                session.Run("tap confirmButton");
                Assert.Null(session.Active("AgeGatePopup"));
                // An age of 30 confirmed in the default culture shows the Facebook button.
                Assert.NotNull(session.Active("facebookButton"));

                session.Run("tap playButton");
                Assert.Contains("scene: LannodexGameplay", session.Run("screen"));
            }
        }

        [Fact]
        public void AnEuAdultGetsTheLegalPopupAndAChildGetsNoFacebookButton()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // The test treats the de-DE culture as an EU locale.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                using (var session = new Session())
                {
                    session.Run("type ageInput 30");
                    session.Run("tap confirmButton");
                    Assert.NotNull(session.Active("OptOutLegalPopup"));
                    session.Run("tap closeButton");
                    Assert.Null(session.Active("OptOutLegalPopup"));
                }
                using (var session = new Session())
                {
                    // Age 10 gets neither the legal popup nor the Facebook button, but the play
                    // button remains.
                    session.Run("type ageInput 10");
                    session.Run("tap confirmButton");
                    Assert.Null(session.Active("OptOutLegalPopup"));
                    Assert.Null(session.Active("facebookButton"));
                    Assert.NotNull(session.Active("playButton"));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EscapeOpensTheExitPopupWhereCancelClosesItAndConfirmQuits()
        {
            using (var session = new Session(Session.ReturningPlayer(5)))
            {
                session.Run("key Escape");
                Assert.NotNull(session.Active("ExitPopup"));
                session.Run("tap cancelButton");
                Assert.Null(session.Active("ExitPopup"));
                // Cancel must close the popup without quitting.
                Assert.False(session.HasQuit);

                session.Run("key Escape");
                session.Run("tap confirmButton");
                Assert.True(session.HasQuit);
            }
        }
    }
}
