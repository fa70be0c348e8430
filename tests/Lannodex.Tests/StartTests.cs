/*
 * Starts a default session, checks that its screen report begins with the Title scene, then quits
 * and checks that the session records it.
 */
using Xunit;

namespace Lannodex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartLoadsTitleAndAnswersScreenAndQuit()
        {
            using (var session = new Session())
            {
                Assert.StartsWith("scene: Title", session.Run("screen"));
                Assert.Equal("bye", session.Run("quit"));
                Assert.True(session.HasQuit);
            }
        }
    }
}
