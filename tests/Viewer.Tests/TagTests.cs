/*
 * Drives the viewer through a simulated player to check scanning Rex tags. The tests cover
 * rejecting foreign links, anchoring the model on a detected plane, the prompts shown when no
 * plane is hit, the per-user scan history and opening a reference from a deep link. All tests run
 * in the shared Engine collection, and most begin with StartSignedIn on a platform with or without
 * AR. Tag is a link prefix that takes a reference number, and OtherLink never matches it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class TagTests
    {
        private const string Tag = "https://rex.rexserver.example/rex-gateway/api/v2/rexReferences/";
        private const string OtherLink = "https://example.com/not/a/rex/reference/link/at/all";

        /// <summary>
        /// Makes the first-launch choice as a guest, then signs in from the menu, so scans go into
        /// a named user's history.
        /// </summary>
        private static void StartSignedIn(string platform)
        {
            Player.Start(platform);
            Player.SignedInAsGuest();
            Player.Do("click ButtonFirstScanTag", "click ButtonMenu");
            Player.SignIn("anna");
            Player.Do("click ButtonMenu");
        }

        /// <summary>
        /// Reads whether the renderer on the first TogglePlanesOnTrackingStateChange found is
        /// enabled. If no such object exists, the lookup fails.
        /// </summary>
        private static bool PlaneShown => UnityEngine.Object.FindObjectOfType<TogglePlanesOnTrackingStateChange>().GetComponent<MeshRenderer>().enabled;

        [Fact]
        public void ScannedTagIsAnchoredOnThePlaneAndAddedToTheHistory()
        {
            StartSignedIn("android");
            // A link without the Tag prefix is rejected with a message.
            Player.CameraSees(OtherLink);
            Assert.True(Player.Sees("This is not a valid Rex tag."));
            Player.CameraSees(Tag + "101");
            // The floor lies 1.4 m below the camera; the reference's file transformation is kept.
            Assert.True(Player.Sees("Office [OFF-1] at (0.50, -1.40, 1.65) rotation (0.00, 315.00, 0.00)"));
            // The history is reached from the menu once the camera no longer sees the tag.
            Player.Do("camera none", "click ButtonMenu", "click ButtonRexTagHistory");
            Assert.Contains("[Office] ButtonOpenTag", Player.Screen);
        }

        [Fact]
        public void WithoutAPlaneHitTheScanAsksToWaitLongerOrPlaceWithoutAnchor()
        {
            StartSignedIn("android");
            // With tracking off no plane can be hit, so the scan cannot anchor and both prompts
            // appear.
            Player.Do("tracking off");
            Player.CameraSees(Tag + "101");
            Assert.True(Player.Sees("Please detect a surface first."));
            Assert.True(Player.Sees("No surface found yet."));
            // Waiting hides the prompt. Once tracking returns, the pending reference is anchored
            // without a new scan.
            Player.Do("click ButtonWait", "wait 6");
            Assert.DoesNotContain("No surface found yet.", Player.Screen);
            Player.Do("tracking on");
            Assert.True(Player.Sees("Office [OFF-1] at (0.50, -1.40, 1.65)"));

            // A second scan with tracking off brings the prompt back, this time for the other
            // answer.
            Player.Do("tracking off", "click ButtonMenu", "click ButtonScanTag");
            Assert.True(Player.Sees("No surface found yet."));
            // The answer loads the looked-up tag, also once the tag has left the view.
            Player.Do("camera none", "click ButtonPlaceWithoutAnchor");
            Assert.True(Player.Sees("Showing the model without an anchor."));
            // The model is held in front of the camera until a tap places it.
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<FileTransformationContainer>()?.transform.parent == Camera.main.transform, 10f));
            Assert.DoesNotContain("No surface found yet.", Player.Screen);
        }

        [Fact]
        public void TagHistoryListsScansNewestFirstAndTapLoadsOneAgain()
        {
            StartSignedIn("linux");
            Player.CameraSees(Tag + "101");
            // Without AR the model is shown directly.
            Assert.True(Player.Sees("Floor colour"));
            Player.Do("camera none", "click ButtonMenu", "click ButtonScanTag");
            Player.CameraSees(Tag + "103");
            Assert.True(Player.Sees("Body colour"));

            // Reopening the scanner and then the menu leads to the history.
            Player.Do("camera none", "click ButtonMenu", "click ButtonScanTag", "click ButtonMenu", "click ButtonRexTagHistory");
            var screen = Player.Screen;
            Assert.DoesNotContain("HALL-1", screen);
            // Machine Hall, scanned last, must come before Office. If either entry is missing,
            // IndexOf gives -1 and the range check fails.
            Assert.InRange(screen.IndexOf("[Machine Hall] ButtonOpenTag"), 0, screen.IndexOf("[Office] ButtonOpenTag"));
            // The first open button belongs to the newest entry, which shows the Machine Hall
            // model's text again.
            Player.Do("click ButtonOpenTag");
            Assert.True(Player.Sees("Body colour"));
            // ben, signed in after anna in the same run, has no history yet.
            Player.Do("click ButtonMenu", "click ButtonSettings", "click ButtonLogout");
            Player.SignedInAsGuest();
            Player.Do("click ButtonMenu");
            Player.SignIn("ben");
            Player.Do("click ButtonRexTagHistory");
            Assert.DoesNotContain("ButtonOpenTag", Player.Screen);
        }

        [Fact]
        public void DeepLinkLoadsTheReferenceAfterSignInOtherLinksResumeScanning()
        {
            // The first start only makes the first-launch choice. The second, with kept data and a
            // deep link, opens reference 111 directly without the scanner.
            Player.Start();
            Player.Do("click ButtonFirstScanTag");
            Player.Start(keepData: true, deeplink: Tag + "111");
            Assert.True(Player.Sees("Roof colour"));
            Assert.DoesNotContain("QRScanline", Player.Screen);

            // A foreign deep link received while running shows an error and brings the scan line
            // back.
            Player.Do("deeplink " + OtherLink);
            Assert.True(Player.Sees("This link is not valid."));
            Assert.Contains("* QRScanline", Player.Screen);
        }

        [Fact]
        public void PlaneHelpShowsAndPlanesHideWhileTrackingIsLost()
        {
            Player.Start("android");
            Player.Do("click ButtonFirstScanTag");
            // While tracking, the plane renderer is on and no help text shows. Losing tracking
            // swaps the two, and regaining it restores them.
            Assert.True(PlaneShown);
            Assert.DoesNotContain("Move your device slowly", Player.Screen);
            Player.Do("tracking off");
            Assert.Contains("Move your device slowly to detect a surface.", Player.Screen);
            Assert.False(PlaneShown);
            Player.Do("tracking on");
            Assert.DoesNotContain("Move your device slowly", Player.Screen);
            Assert.True(PlaneShown);
        }
    }
}
