/*
 * Checks that the first-launch overlay shows on a fresh start and stays gone once a choice has
 * been made, even after a restart.
 */
using Xunit;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartShowsMainCanvasAndFirstLaunchOverlayUntilAChoice()
        {
            Player.Start();
            Assert.True(Player.Sees("Welcome to"));
            Assert.Contains("AR is not supported", Player.Screen);
            Player.Do("click ButtonFirstScanTag");
            Assert.DoesNotContain("Welcome to", Player.Screen);
            // Restarting with kept data goes straight to the menu button.
            Player.Start(keepData: true);
            Assert.True(Player.Sees("[ButtonMenu]"));
            Assert.DoesNotContain("Welcome to", Player.Screen);
        }
    }
}
