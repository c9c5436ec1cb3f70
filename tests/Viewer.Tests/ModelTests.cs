/*
 * Each test restarts the app through Open, signs in as a named user where a project list is
 * needed, then drives the app with Player commands while inspecting the scene directly. Models
 * finds every loaded model container, Pivot requires exactly one model and reads its centre, and
 * Near compares positions within a small tolerance. Server links are built from the Api base URL.
 * The Engine collection keeps these tests from running alongside the other engine tests that share
 * the scene.
 */
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json;
using PelteRel.Rex.Web;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>Opening projects and the demo, moving, hiding and fading models, saving placement.</summary>
    [Collection("Engine")]
    public class ModelTests
    {
        /// <summary>
        /// The base of the server API, used to build the project and reference links in the tests
        /// below.
        /// </summary>
        private const string Api = "https://rex.rexserver.example/rex-gateway/api/v2/";

        /// <summary>Starts the app, waits for the guest sign-in, leaves the first-launch overlay and signs in a user if given.</summary>
        private static void Open(string platform, string user = null, string overlayButton = "ButtonFirstScanTag")
        {
            Player.Start(platform);
            Player.SignedInAsGuest();
            Player.Do("click " + overlayButton);
            // Only when a user is given does the helper open the menu, sign in and go on to the
            // project list, so callers that pass a user start on that list.
            if (user != null)
            {
                Player.Do("click ButtonMenu");
                Player.SignIn(user);
                Player.Do("click ButtonProjects");
            }
        }

        /// <summary>
        /// The scene is searched on every read, so the result reflects models loaded or removed
        /// since the last call.
        /// </summary>
        private static FileTransformationContainer[] Models => Object.FindObjectsOfType<FileTransformationContainer>();

        /// <summary>
        /// Single throws unless exactly one model is loaded, so any test that reads Pivot also
        /// asserts that there is just one.
        /// </summary>
        private static Vector3 Pivot => Models.Single().CenterPosition;

        /// <summary>
        /// Passes when the two points are less than 0.02 units apart; on failure the message shows
        /// both.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.02f, expected + " != " + actual);

        [Fact]
        public void OpeningAProjectLoadsRootAndChildModelsInFrontOfTheCameraAndKeepsItForOffline()
        {
            Open("linux", "anna");
            Assert.True(Player.Sees("[Office Building]"));
            Player.Do("click Office Building");
            // Download progress shows while the models load and is gone once their texts appear.
            Assert.Contains("== DownloadProgress", Player.Screen);
            Assert.True(Player.Sees("Legs colour"));
            Assert.True(Player.Sees("Window colour"));
            Assert.Contains("Office [OFF-1] at", Player.Screen);
            Assert.Contains("Desk Area [OFF-1-DESK] at", Player.Screen);
            // The child reference has no relative transformation of its own: it is not turned like its parent.
            Assert.Matches(@"Desk Area \[OFF-1-DESK\] at .* rotation \(0.00, 0.00, 0.00\)", Player.Screen);
            Assert.DoesNotContain("== DownloadProgress", Player.Screen);
            // Every model, root and child alike, starts centred 1.5 units ahead of the camera
            // origin and 0.1 below it.
            Assert.All(Models, m => Near(new Vector3(0f, -0.1f, 1.5f), m.CenterPosition));
            // Reading the project list cache back from disk shows that the opened project was kept
            // for offline use.
            var kept = new ListCache<RexProjectMetaDataV2>("project-list-cache");
            Assert.True(kept.Read());
            Assert.Contains("Office Building", kept.Entries.Select(e => e.Name));
        }

        [Fact]
        public void OpeningAProjectWithoutModelOrPermissionShowsAToast()
        {
            Open("linux", "anna");
            Assert.True(Player.Sees("[Product Manual]"));
            Player.Do("click Product Manual");
            Assert.True(Player.Sees("This project has no supported model file."));
            Assert.Empty(Models);

            // An entry of ben's list whose project he may no longer read.
            Open("linux", "ben");
            Assert.True(Player.Sees("[Garden Pavilion]"));
            var entry = App.Find<Button>("Garden Pavilion", b => true, true).GetComponentInParent<ProjectListEntry>();
            // Points an existing entry at project 6 under the name Private Archive. Clicking it
            // must end in the permission message. Newtonsoft accepts the single-quoted JSON.
            entry.Initialize(JsonConvert.DeserializeObject<RexProjectMetaDataV2>("{'name':'Private Archive','_links':{'self':{'href':'" + Api + "projects/6'}}}"));
            Player.Do("click Private Archive");
            Assert.True(Player.Sees("You do not have permission to view this project."));
            Assert.Empty(Models);
        }

        [Fact]
        public void DemoModelIsPlacedByTapThenTurnedMovedScaledResetAndPlacedAgain()
        {
            Open("android", overlayButton: "ButtonLoadDemo");
            Assert.True(Player.Sees("Roof colour"));
            Player.Do("tap 540 960");
            // The first tap places the model on the floor 1.4 units ahead, with the floor height
            // taken from ARDevice.FloorDistance.
            var floor = new Vector3(0f, -ARDevice.FloorDistance, 1.4f);
            Near(floor, Pivot);
            Assert.DoesNotContain("ButtonPlace", Player.Screen);
            // A second tap on the placed model selects it, which shows the reset button.
            Player.Do("tap 540 960");
            Assert.Contains("[ButtonResetPlacement]", Player.Screen);

            var model = Models.Single().transform;
            // A one-finger sideways drag turns the model about y without moving its pivot.
            Player.Do("drag 200 0");
            Assert.NotEqual(0f, model.eulerAngles.y);
            Near(floor, Pivot);
            Player.Do("drag 0 1800 2");
            // With AR, two fingers move the model along the floor (z grows while y stays), and
            // three fingers lift it (y grows while z stays).
            Assert.True(Pivot.z > 1.6f && Mathf.Abs(Pivot.y - floor.y) < 0.01f, "two fingers move on the floor: " + Pivot);
            var moved = Pivot;
            Player.Do("drag 0 600 3");
            Assert.True(Pivot.y > floor.y + 0.3f && Mathf.Abs(Pivot.z - moved.z) < 0.01f, "three fingers lift: " + Pivot);
            float size = model.localScale.x;
            Player.Do("pinch 2");
            Assert.True(model.localScale.x > size * 1.1f);
            size = model.localScale.x;
            // In the other scale mode a pinch leaves the scale at 1. Switching back restores the
            // free scale from before.
            Player.Do("click ButtonScaleMode", "pinch 2");
            Assert.Equal(1f, model.localScale.x, 3);
            Player.Do("click ButtonScaleMode");
            Assert.Equal(size, model.localScale.x, 3);
            // The free-scale indicator shows below the model's base.
            Assert.True(model.GetComponentInChildren<CanvasController>().transform.position.y < Pivot.y);

            // Place returns the model to the floor point.
            Player.Do("click ButtonPlace", "wait 1");
            Near(floor, Pivot);
            // Reset placement puts the model back on the floor, unturned and smaller than the free
            // scale, and leaves it unselected.
            Player.Do("tap 540 960", "click ButtonResetPlacement", "wait 1");
            Near(floor, Pivot);
            Assert.Equal(0f, model.eulerAngles.y, 1);
            Assert.True(model.localScale.x < size);
            Assert.DoesNotContain("[ButtonResetPlacement]", Player.Screen);
            // The sidebar's deselect leaves the model that is being placed.
            Player.Do("click ButtonMenu", "key escape", "tap 540 960", "tap 540 960");
            Assert.Contains("[ButtonResetPlacement]", Player.Screen);
            // A reset while placing turns the model by one drag, not twice.
            Player.Do("click ButtonPlace", "click ButtonResetPlacement", "drag 300 0");
            // Precision 0 rounds both values to whole degrees before comparing, so the angle must
            // round to 309.
            Assert.Equal(309.4f, model.eulerAngles.y, 0);

            // Without AR the model is selected at once; two fingers move it up, three on the ground.
            Open("linux", overlayButton: "ButtonLoadDemo");
            Assert.True(Player.Sees("Roof colour"));
            var start = Pivot;
            Player.Do("drag 0 1800 2");
            Assert.True(Pivot.y > start.y + 0.3f && Mathf.Abs(Pivot.z - start.z) < 0.01f, "two fingers lift: " + Pivot);
            start = Pivot;
            Player.Do("drag 0 600 3");
            Assert.True(Pivot.z > start.z + 0.3f && Mathf.Abs(Pivot.y - start.y) < 0.01f, "three fingers move on the ground: " + Pivot);
        }

        [Fact]
        public void ModelsOfAReferenceCanBeHiddenButNotAll()
        {
            Open("linux", "anna");
            Assert.True(Player.Sees("[Machine Hall]"));
            Player.Do("click Machine Hall");
            Assert.True(Player.Sees("[ButtonModels]"));
            Player.Do("click ButtonModels");
            // The model list starts with every file ticked. Hiding press.rex marks its parts
            // hidden while machine.rex's parts stay shown.
            Assert.Contains("[x] machine.rex machine.rex", Player.Screen);
            Player.Do("toggle press.rex off");
            Assert.Contains("Top (hidden)", Player.Screen);
            Assert.Contains("Legs (hidden)", Player.Screen);
            Assert.Contains("    Body colour", Player.Screen);
            // With only one model still visible its toggle is disabled, so the last visible model
            // cannot be hidden and the command reports that no toggle is usable.
            Assert.Contains("[x] machine.rex (disabled)", Player.Screen);
            Assert.StartsWith("no usable toggle", Player.Do("toggle machine.rex off"));
            Player.Do("toggle press.rex on");
            Assert.Contains("[x] machine.rex machine.rex", Player.Screen);
            Assert.DoesNotContain("(hidden)", Player.Screen);
        }

        [Fact]
        public void TransparencySliderFadesTheModelImage()
        {
            Open("linux", overlayButton: "ButtonLoadDemo");
            Assert.True(Player.Sees("[ButtonTransparency]"));
            var image = App.Find<RawImage>("ModelImage", i => true);
            // The model image starts at 0.95 alpha, and the slider shows that value before it is
            // moved.
            Assert.Equal(0.95f, image.color.a, 3);
            Player.Do("click ButtonTransparency");
            Assert.Contains("SliderTransparency: 0.95", Player.Screen);
            Player.Do("slider SliderTransparency 0.4");
            Assert.Contains("model image alpha 0.40", Player.Screen);
        }

        [Fact]
        public void SavePlacementButtonStaysHiddenWithoutTheLicenceItem()
        {
            // A signed-in user scans a tag and selects its model: only the licence item would show the button.
            Open("android", "anna");
            Player.Do("click ButtonBack", "click ButtonMenu");
            // Feeds the camera a reference link, so the app opens it as if a tag had been scanned.
            Player.CameraSees(Api + "rexReferences/103");
            Assert.True(Player.Sees("Legs colour"));
            // Stops the camera feed, then taps once to place and once to select, the state in
            // which the save button could appear.
            Player.Do("camera none", "tap 540 960", "tap 540 960");
            Assert.Contains("[ButtonPlace]", Player.Screen);
            Assert.DoesNotContain("ButtonSaveTransform", Player.Screen);
        }
    }
}
