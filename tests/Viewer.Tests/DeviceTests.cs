/*
 * Device-level tests that drive the running app through Player's text commands. They cover photos
 * taken in different orientations, offline behaviour with cached projects, orientation-aware
 * buttons and drag turning, and the log console gesture. Photos are checked by reading the saved
 * JPGs from the gallery folder under Player.DataPath: Photos lists them oldest first, and JpegSize
 * reads their dimensions from the file bytes. The Engine collection keeps these tests from running
 * in parallel with the other engine tests, which share the same engine and scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using StbImageSharp;
using StbImageWriteSharp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Viewer.Tests
{
    [Collection("Engine")]
    public class DeviceTests
    {
        [Fact]
        public void PhotoFlashesHidesTheUiAndSavesAJpgTurnedToTheDevice()
        {
            Player.Start();
            Player.SignedInAsGuest();
            Player.Do("click ButtonFirstScanTag");
            var before = Player.Screen;
            // The shutter's AudioSource is fetched before the photo is taken, so its play count
            // can be checked right after the click.
            var shutter = Object.FindObjectOfType<CapturePhoto>().GetComponent<AudioSource>();
            Player.Do("orientation landscapeleft", "click ButtonPhoto");
            var shot = Player.Screen;
            // Right after the click the flash shows and the photo and menu buttons are gone, so no
            // UI ends up in the saved picture.
            Assert.Contains("* PhotoFlash", shot);
            Assert.DoesNotContain("ButtonPhoto", shot);
            Assert.DoesNotContain("ButtonMenu", shot);
            Assert.Equal(1, shutter.PlayCount);
            Player.Do("wait 2");
            // Two seconds later the screen is back to what it was, except that the landscape-left
            // turn has rotated the UI from 0 to 270 degrees.
            Assert.Equal(before.Replace("z angle 0.00", "z angle 270.00"), Player.Screen);
            Player.Do("orientation portrait", "click ButtonPhoto", "wait 2");
            // Photos are listed oldest first. The landscape shot comes first at 1920 by 1080, and
            // the portrait shot second at 1080 by 1920.
            Assert.Equal(new[] { (1920, 1080), (1080, 1920) }, Photos().Select(JpegSize));
        }

        [Fact]
        public void PhotoKeepsTheCameraPictureUprightInBothLandscapes()
        {
            Player.Start();
            var png = Path.Combine(Player.DataPath, "top-red.png");
            // The image is 4 pixels wide and 8 tall with 4 bytes per pixel, which gives 128 bytes.
            var rgba = new byte[4 * 8 * 4];
            for (int i = 0; i < 32; i++)
            {
                // Offset 0 is the red byte of pixel i and offset 2 its blue byte, so the first 16
                // pixels (the top four rows) are red and the rest blue. The chained assignment
                // also sets byte 3, alpha, to 255.
                rgba[i * 4 + (i < 16 ? 0 : 2)] = rgba[i * 4 + 3] = 255;
            }
            Directory.CreateDirectory(Player.DataPath);
            using (var file = File.Create(png))
            {
                new ImageWriter().WritePng(rgba, 4, 8, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
            }
            // Feeds the written PNG to the camera, so every photo shows a known picture: red on
            // top, blue below.
            Player.Do("click ButtonFirstScanTag", "camera " + png);
            foreach (var (orientation, leftSide) in new[] { ("landscapeleft", "red"), ("landscaperight", "blue") })
            {
                Player.Do("orientation " + orientation, "click ButtonPhoto", "wait 1");
                var photo = ImageResult.FromMemory(File.ReadAllBytes(Photos().Last()), StbImageSharp.ColorComponents.RedGreenBlue);
                // Samples the red byte of pixel x in the middle row of the RGB photo; a value
                // above 127 counts as red, anything else as blue. For a 1920-wide photo,
                // Colour(10) reads byte ((Height / 2) * 1920 + 10) * 3.
                string Colour(int x) => photo.Data[(photo.Height / 2 * photo.Width + x) * 3] > 127 ? "red" : "blue";
                // Turned left, the top of the picture lands on the left of the photo, so red is on
                // the left and blue on the right. Turned right, the two sides swap.
                Assert.Equal((leftSide, leftSide == "red" ? "blue" : "red"), (Colour(10), Colour(photo.Width - 10)));
            }
        }

        [Fact]
        public void OfflineShowsTheIndicatorTheCachedProjectAndNoUncachedModel()
        {
            Player.Start();
            Player.SignedInAsGuest();
            // A fresh guest session that can reach the server shows no connection indicator.
            Assert.DoesNotContain("ConnectionIndicator", Player.Screen);
            Player.Do("click ButtonFirstScanTag", "click ButtonMenu");
            Player.SignIn("anna");
            Player.Do("click ButtonProjects");
            Assert.True(Player.Sees("[Private Archive]"));
            Open("Private Archive");
            Assert.True(Player.Sees("Floor colour"));
            // A project opened at the next start joins the one kept from this start.
            Player.Start(keepData: true);
            Player.Do("click ButtonMenu", "click ButtonProjects");
            Assert.True(Player.Sees("[Machine Hall]"));
            Open("Machine Hall");
            Assert.True(Player.Sees("Body colour"));
            // The current value is saved so the finally block can restore it even if an assertion
            // fails.
            var online = Environment.GetEnvironmentVariable("UNITY_HOST_OVERRIDES");
            // Points the server's host at a local port from Player.FreePort, so requests stop
            // reaching the server and the app has to show itself offline.
            Environment.SetEnvironmentVariable("UNITY_HOST_OVERRIDES", "rex.rexserver.example=http://127.0.0.1:" + Player.FreePort());
            try
            {
                Assert.True(Player.Sees("* ConnectionIndicator"));
                Player.Do("click ButtonMenu", "click ButtonScanTag", "click ButtonMenu", "click ButtonProjects");
                Assert.True(Player.Sees("[Private Archive]"));
                // Office Building was never opened, so it is missing from the offline list, and
                // Private Archive's model is not shown until that project is opened.
                Assert.DoesNotContain("[Office Building]", Player.Screen);
                Assert.DoesNotContain("Floor colour", Player.Screen);
                Open("Private Archive");
                Assert.True(Player.Sees("Floor colour"), Player.Screen);
                // Emptying the file cache removes the downloaded model while the project entry
                // stays, which leads to the not-available message.
                foreach (var file in Directory.GetFiles(Path.Combine(Player.DataPath, "filecache")))
                {
                    File.Delete(file);
                }
                Player.Do("click ButtonMenu", "click ButtonProjects");
                Open("Private Archive");
                Assert.True(Player.Sees("This model is not available offline."));
                // The loading indicator must be gone rather than left showing for a model that
                // cannot arrive.
                Assert.DoesNotContain("== LoadingIndicator", Player.Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_HOST_OVERRIDES", online);
            }
            // Once the override is restored, the app must notice within ten seconds that it is
            // online again and hide the indicator.
            Assert.True(Engine.RunUntil(() => !Player.Screen.Contains("ConnectionIndicator"), 10f));
        }

        [Fact]
        public void TurningTheDeviceTurnsTheButtonsAndTheDragThatTurnsTheModel()
        {
            Player.Start("android");
            Player.SignedInAsGuest();
            Player.Do("click ButtonLoadDemo");
            Assert.True(Player.Sees("Roof colour"));
            // Place, select, turn to landscape, then lay the phone flat (which keeps landscape).
            Player.Do("tap 540 960", "wait 1", "tap 540 960", "orientation landscapeleft", "wait 1", "orientation faceup", "wait 1");
            Assert.Contains("[ButtonPlace]", Player.Screen);
            // Both UI pieces that follow the orientation still read 270 degrees after the phone is
            // laid flat, because face-up keeps the last landscape.
            Assert.Equal(new[] { 270f, 270f }, Object.FindObjectsOfType<UIOrientationRotation>().Select(r => MathF.Round(r.transform.eulerAngles.z)));
            Assert.Contains("[ButtonMenu] ButtonMenu z angle 270.00", Player.Screen);
            // In landscape a sideways screen drag must not turn the model, while the upward drag
            // turns it 90 degrees about y. Drags are mapped through the device's turn.
            Player.Do("drag 300 0");
            Assert.Contains("rotation (0.00, 0.00, 0.00)", Player.Screen);
            Player.Do("drag 0 300");
            Assert.Contains("rotation (0.00, 90.00, 0.00)", Player.Screen);
        }

        [Fact]
        public void LogConsoleGestureOpensNoConsoleInTheProductionBuild()
        {
            Player.Start();
            // Console output is redirected into a buffer so that anything the console prints can
            // be searched. The original writer is put back in finally, so later tests still write
            // to the real console.
            var stdout = Console.Out;
            var shown = new StringWriter();
            Console.SetOut(shown);
            try
            {
                // A four-finger drag of zero distance.
                Player.Do("drag 0 0 4");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.DoesNotContain("Lunar Console", shown.ToString());
        }

        /// <summary>Taps the project list entry with this title.</summary>
        private static void Open(string project)
        {
            // Single throws if no button, or more than one, carries this title, so duplicate list
            // entries fail the test. The short wait lets the click's effects run.
            Object.FindObjectsOfType<Button>().Single(b => b.name == "ButtonOpenProject" && b.GetComponentInChildren<TextMeshProUGUI>().text == project).onClick.Invoke();
            Player.Do("wait 0.1");
        }

        /// <summary>
        /// Files are ordered by last write time, so Last() is the most recent photo.
        /// </summary>
        private static string[] Photos() =>
            Directory.GetFiles(Path.Combine(Player.DataPath, "Gallery", AppConfiguration.AlbumName), "*.jpg").OrderBy(File.GetLastWriteTimeUtc).ToArray();

        /// <summary>Width and height from the JPG's start-of-frame segment.</summary>
        private static (int, int) JpegSize(string path)
        {
            var b = File.ReadAllBytes(path);
            // Parsing starts past the two-byte start-of-image marker and jumps from segment to
            // segment. Each segment is a 0xFF byte, a marker byte, then a big-endian length that
            // counts itself but not the marker. For an APP0 segment of length 16 at offset 2, the
            // next marker is at 2 + 2 + 16 = 20.
            int i = 2;
            while (b[i + 1] != 0xC0)
            {
                i += 2 + (b[i + 2] << 8 | b[i + 3]);
            }
            // In the 0xC0 start-of-frame segment, the length is followed by one precision byte,
            // then the height at i+5..6 and the width at i+7..8, both big-endian. The tuple is
            // returned as (width, height).
            return (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
        }
    }
}
