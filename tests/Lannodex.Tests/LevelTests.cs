/*
 * Plays bubble-shooter levels end to end through Session. Most tests pass a level as inline JSON
 * to Session.BeforeLevel and start it through Level. They then fire shots at screen points with
 * Shoot and check which bubbles remain by their cell descriptions. Board rows give one colour per
 * cell, with an empty string for an empty cell. The bubbles array adds special kinds at a column
 * and row. One test walks a brand-new player into the first levels, and another reads the shipped
 * level database directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Lannodex.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Fails at once if the info popup is missing, so later asserts never run against the wrong
        /// screen; the play tap then dismisses it and starts the level.
        /// </summary>
        private static Session Level(string level)
        {
            Session session = Session.BeforeLevel(level);
            Assert.NotNull(session.Active("LevelInfoPopup"));
            session.Run("tap playButton");
            return session;
        }

        [Fact]
        public void ANewPlayerWinsTheFirstLevelAndNextOpensTheNextLevelsGoals()
        {
            using (var session = new Session())
            {
                // A fresh home opens on the age prompt; 30 is typed before confirming.
                session.Run("type ageInput 30");
                session.Run("tap confirmButton");
                session.Run("tap playButton");
                session.Run("wait 1");
                // The first level starts without the info popup that Level expects, which is why
                // this test does not use that helper.
                Assert.Null(session.Active("LevelInfoPopup"));
                Assert.Contains("text=\"10\"", session.Active("bubblesLeftText"));

                session.Shoot(5, 8);
                // After one shot no coloured bubble is left on the board.
                Assert.Null(session.Active("ColoredBubble"));
                session.Run("wait 5");
                Assert.NotNull(session.Active("MissionTallyPopup"));
                // While the tally popup is up, the completed index still reads -1, the value
                // before any level is counted.
                Assert.Equal(-1, (int)session.PlayerData.highestLevelCompletedIndex);

                session.Run("tap playButton");
                session.Run("wait 2");
                Assert.Contains("Level 1", session.Active("levelHeaderText"));
                // The next level's popup reads Level 1 with a goal of x2; once started, its
                // objective counter begins at 0 / 2.
                Assert.Contains("x2", session.Active("missionItemProgress1"));
                session.Run("tap playButton");
                Assert.Null(session.Active("LevelInfoPopup"));
                Assert.Contains("0 / 2", session.Active("objectiveText"));
            }
        }

        [Fact]
        public void EveryLevelFrom0To99ShipsWithBubblesOnItsBoardAndBubblesToShoot()
        {
            using (var session = new Session())
            {
                // Numbers 0 to 99 inclusive, 100 lookups; each failure message names the level so
                // a broken entry is easy to find.
                for (int number = 0; number <= 99; number++)
                {
                    dynamic level = session.Call("QuameVio.ExampleProject.LevelDatabase", "GetLevelData", number);
                    Assert.True(level != null, "no level " + number);
                    Assert.True(level.bubbleCount > 0, "no bubbles to shoot on level " + number);
                    // A board counts as empty when every cell of every row is the empty string.
                    Assert.True(((IEnumerable<string[]>)level.rows).SelectMany(row => row).Any(cell => cell != ""), "an empty board on level " + number);
                }
            }
        }

        [Fact]
        public void AMatchPopsTheGroupTheLooseBubblesDropAndTheLastBubbleLosesTheLevel()
        {
            // Two bubbles to shoot. The board has a red pair at cells 0 and 1, a lone red at 9,
            // and glass at column 0 in the row below the pair.
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 2, \"rows\": [[\"red\", \"red\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"red\"]], " +
                                           "\"bubbles\": [{\"col\": 0, \"row\": 1, \"kind\": \"Glass\"}]}"))
            {
                // The first shot is expected to join the pair at 2,0 so three reds pop; the glass
                // held only by them drops, and the distant red at 9,0 stays.
                session.Shoot(2.5f, 13.2f);
                Assert.Null(session.Active("ColoredBubble red cell 0,0"));
                Assert.Null(session.Active("ColoredBubble red cell 2,0"));
                Assert.Null(session.Active("LannodexGlassBubble"));
                Assert.NotNull(session.Active("ColoredBubble red cell 9,0"));
                Assert.Contains("text=\"1\"", session.Active("bubblesLeftText"));

                // The last shot lands alone at 4,0 with no match, so the bubbles run out and the
                // second-chance offer appears.
                session.Shoot(5, 8);
                Assert.NotNull(session.Active("ColoredBubble red cell 4,0"));
                Assert.NotNull(session.Active("SecondChancePopup"));
            }
        }

        [Fact]
        public void AShotBouncesOffTheSideWallAndEscapePausesAfterIt()
        {
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, \"rows\": [[\"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"red\"]]}"))
            {
                // Escape before the first shot does not pause; after a shot it does.
                session.Run("key Escape");
                Assert.Null(session.Active("PausePopup"));

                // The only red sits at 9,0, and this aim is expected to come off the side wall and
                // finish at cell 4,0.
                session.Shoot(0.5f, 6.62f);
                Assert.NotNull(session.Active("ColoredBubble red cell 4,0"));

                session.Run("key Escape");
                Assert.NotNull(session.Active("PausePopup"));
            }
        }

        [Fact]
        public void ARainbowRockTouchedByItsColourPopsTheColourGroupsAroundIt()
        {
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, " +
                                           "\"rows\": [[\"red\", \"red\", \"\", \"\", \"\", \"red\", \"red\", \"red\", \"\", \"\"]], " +
                                           "\"bubbles\": [{\"col\": 4, \"row\": 0, \"kind\": \"RainbowRock\", \"color\": \"red\", \"isMorphVariant\": false}]}"))
            {
                // The rock sits at 4,0 between reds at 0-1 and reds at 5-7, and the shot lands red
                // at 3,0 against it. The rock, the landed bubble and the touching group 5-7 pop,
                // while the group at 0-1, which does not touch the rock, stays.
                session.Shoot(3.5f, 13.2f);
                Assert.Null(session.Active("RainbowRockBubble"));
                Assert.Null(session.Active("ColoredBubble red cell 3,0"));
                Assert.Null(session.Active("ColoredBubble red cell 7,0"));
                Assert.NotNull(session.Active("ColoredBubble red cell 0,0"));
            }
        }

        [Fact]
        public void AMorphRockTakesAnotherColourOnTheBoardEachTurn()
        {
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, " +
                                           "\"rows\": [[\"red\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"blue\"]], " +
                                           "\"bubbles\": [{\"col\": 4, \"row\": 0, \"kind\": \"RainbowRock\", \"color\": \"colorless\", \"isMorphVariant\": true}]}"))
            {
                // A colourless morph rock starts as one of the colours on the board, here red or
                // blue.
                string before = session.Active("RainbowRockBubble");
                Assert.True(before.StartsWith("RainbowRockBubble red") || before.StartsWith("RainbowRockBubble blue"), before);
                session.Shoot(2.5f, 13.2f);
                string after = session.Active("RainbowRockBubble");
                // After one turn its description must differ, meaning it took another colour.
                Assert.NotEqual(before, after);
            }
        }

        [Fact]
        public void TouchedGlassShattersWithAllTheGlassJoinedToIt()
        {
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, \"rows\": [[\"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"red\"]], " +
                                           "\"bubbles\": [{\"col\": 1, \"row\": 0, \"kind\": \"Glass\"}, {\"col\": 2, \"row\": 0, \"kind\": \"Glass\"}, " +
                                           "{\"col\": 3, \"row\": 0, \"kind\": \"Glass\"}, {\"col\": 7, \"row\": 0, \"kind\": \"Glass\"}]}"))
            {
                // Glass at 1, 2 and 3 forms one joined group, and the shot lands at 4,0 beside 3.
                // All three shatter, the separate glass at 7,0 stays, and the shot bubble itself
                // remains.
                session.Shoot(4.5f, 13.2f);
                Assert.Null(session.Active("LannodexGlassBubble colorless cell 1,0"));
                Assert.NotNull(session.Active("LannodexGlassBubble colorless cell 7,0"));
                Assert.NotNull(session.Active("ColoredBubble red cell 4,0"));
            }
        }

        [Fact]
        public void ADuplicatorTakesTheColourOfTheShotThatLandsOnIt()
        {
            using (Session session = Level("{\"GameMode\": \"PopBubbles\", \"bubbleCount\": 5, \"rows\": [[\"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"\", \"red\"]], " +
                                           "\"bubbles\": [{\"col\": 4, \"row\": 0, \"kind\": \"Duplicator\", \"layer\": 0}]}"))
            {
                Assert.NotNull(session.Active("LannodexDuplicatorBubble colorless cell 4,0"));
                // The red shot landing on the duplicator at 4,0 turns the duplicator red instead
                // of adding a separate red bubble at that cell.
                session.Shoot(4.5f, 13.2f);
                Assert.NotNull(session.Active("LannodexDuplicatorBubble red cell 4,0"));
                Assert.Null(session.Active("ColoredBubble red cell 4,0"));
            }
        }
    }
}
