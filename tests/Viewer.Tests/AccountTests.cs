/*
 * Drives the viewer end to end through Player, which starts the app for a chosen platform, runs
 * text commands such as click, type, toggle, dropdown and drag, and exposes the screen as text
 * that the asserts search. Every test begins with Player.Start, most of them through
 * StartAtProjects. SignIn, OpenAProject and ListIs chain the usual steps. A keepData start reuses
 * what the previous start saved, which is how the tests check what survives a restart. The Engine
 * collection keeps these tests from running in parallel, since they share the static Player and
 * Engine state and set process environment variables.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>Sign-in, project list, settings and sidebar, and the AR scene and language chosen at start.</summary>
    [Collection("Engine")]
    public class AccountTests
    {
        /// <summary>
        /// Reads the saved preferences as raw JSON text, so the tests can check which keys were
        /// written and that no plain user name appears in them.
        /// </summary>
        private static string Prefs => File.ReadAllText(Path.Combine(Player.DataPath, "PlayerPrefs.json"));

        /// <summary>
        /// A command list counts as done only when Player.Do answers with an empty string; any
        /// other answer fails the test and is shown in the failure message.
        /// </summary>
        private static void Do(params string[] commands) => Assert.Equal("", Player.Do(commands));

        /// <summary>A start, past the first-launch overlay, with the sidebar open on the project list once it shows first
        /// (a guest's demo list can show before the guest sign-in ends and reloads it).</summary>
        private static void StartAtProjects(bool keepData = false, string first = "[Demo House]")
        {
            Player.Start(keepData: keepData);
            // A start that keeps data shows no first-launch overlay, so 'wait 0' takes the place
            // of the overlay's click.
            Do(keepData ? "wait 0" : "click ButtonFirstScanTag", "click ButtonMenu", "click ButtonProjects");
            Assert.True(Player.Sees(first), Player.Screen);
            Do("wait 2");
            Assert.True(Player.Sees(first), Player.Screen);
        }

        /// <summary>Taps the first project of the list once one is listed (the list reloads after a sign-in).</summary>
        private static void OpenAProject() => Assert.True(Engine.RunUntil(() => Player.Do("click ButtonOpenProject") == "", 10f));

        private static void SignIn(string user, string password)
        {
            // Starts from the project list: Back returns to the main menu, and Settings there
            // holds the sign-in fields.
            Do("click ButtonBack", "click ButtonSettings", "type InputUsername " + user, "type InputPassword " + password);
            // An empty password leaves Login unpressed, so a test can first look at the disabled
            // button.
            if (password != "") Do("click ButtonLogin");
        }

        /// <summary>The project list entries, top to bottom.</summary>
        private static string Listed() => string.Join(", ", Player.Screen.Split('\n').Select(l => l.Trim())
            .Where(l => l.EndsWith("] ButtonOpenProject")).Select(l => l.Substring(1, l.IndexOf(']') - 1)));

        /// <summary>
        /// Polls through Engine.RunUntil with a limit of 10f, so a list that is still reloading has
        /// time to settle, and on failure the last listed entries become the message. Listed turns
        /// a line such as '[Office Building] ButtonOpenProject' into 'Office Building'.
        /// </summary>
        private static void ListIs(string projects) => Assert.True(Engine.RunUntil(() => Listed() == projects, 10f), Listed());

        [Fact]
        public void StartOnAndroidUsesTheARSceneAndTheSystemLanguage()
        {
            // The start takes its language from LANG, so LANG is set to German here and its old
            // value is put back in finally. A LANG that was unset comes back as null, which
            // removes the variable again.
            var lang = Environment.GetEnvironmentVariable("LANG");
            try
            {
                Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
                Player.Start("android");
                Assert.True(Player.Sees("Willkommen bei"), Player.Screen);
                Do("click ButtonFirstScanTag");
                Assert.True(SceneManager.GetSceneByName("ARCoreScene").isLoaded);
                Assert.DoesNotContain("AR wird", Player.Screen);
                Assert.Contains("* QRScanline", Player.Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LANG", lang);
            }
        }

        [Fact]
        public void GuestIsSignedInAtStartAndSeesTheDemoProjects()
        {
            StartAtProjects();
            Assert.True(Player.Sees("[Demo Tree]"));
            Assert.DoesNotContain("Office Building", Player.Screen);
            // Settings still offers Login, because a guest does not count as signed in.
            Do("click ButtonBack", "click ButtonSettings");
            Assert.Contains("ButtonLogin", Player.Screen);
        }

        [Fact]
        public void SignInSavesEncryptedCredentialsShowsTheNameAndLoadsTheList()
        {
            StartAtProjects();
            SignIn("anna", "");
            // With no password typed yet the Login button is disabled; after a password is typed
            // and Login is clicked, the user's full name appears.
            Assert.Contains("[Log in with Rex] (disabled) ButtonLogin", Player.Screen);
            Do("type InputPassword anna-pass", "click ButtonLogin");
            Assert.True(Player.Sees("Logged in as Anna Berger"), Player.Screen);
            // The password key is written, but the check for 'anna' proves that neither the user
            // name nor the password, which both contain it, is stored in plain text.
            Assert.Contains("REXSHOW_PASSWORD", Prefs);
            Assert.DoesNotContain("anna", Prefs);
            // Option 0 of LanguageDropdown is Deutsch, so the signed-in label switches to German
            // at once.
            Do("dropdown LanguageDropdown 0");
            Assert.Contains("Angemeldet als Anna Berger", Player.Screen);
            Do("click ButtonBack", "click ButtonProjects");
            Assert.True(Player.Sees("[Machine Hall]"), Player.Screen);
        }

        [Fact]
        public void WrongPasswordShowsLoginFailedAndSignsInTheGuestAgain()
        {
            StartAtProjects();
            SignIn("anna", "wrong");
            // A failed sign-in clears the password field, saves no user name and falls back to the
            // guest, whose list holds only demos.
            Assert.True(Player.Sees("Login failed."), Player.Screen);
            Assert.True(Player.Sees("InputPassword: Password"), Player.Screen);
            Assert.DoesNotContain("REXSHOW_USERNAME", Prefs);
            Do("click ButtonBack", "click ButtonProjects");
            Assert.True(Player.Sees("[Demo House]"), Player.Screen);
            Assert.DoesNotContain("Office Building", Player.Screen);
        }

        [Fact]
        public void NextStartSignsInWithTheSavedCredentialsOnlineAndOffline()
        {
            StartAtProjects();
            SignIn("anna", "anna-pass");
            Assert.True(Player.Sees("Logged in as Anna Berger"), Player.Screen);
            // A start with kept data signs in with the saved credentials, so the user's own
            // project comes first in the list.
            StartAtProjects(keepData: true, first: "[Office Building]");
            OpenAProject();
            Assert.True(Player.Sees("[ButtonTransparency]"), Player.Screen);

            var online = Environment.GetEnvironmentVariable("UNITY_HOST_OVERRIDES");
            try
            {
                // Maps the server host to port 9 on the local machine, where nothing is expected
                // to answer, so this start runs offline; the saved name must still show.
                Environment.SetEnvironmentVariable("UNITY_HOST_OVERRIDES", "rex.rexserver.example=http://127.0.0.1:9");
                Player.Start("android", keepData: true);
                Do("click ButtonMenu", "click ButtonSettings");
                Assert.True(Player.Sees("Logged in as Anna Berger"), Player.Screen);
                // No token offline: the kept project is still placed in AR (no licence check throws).
                Do("click ButtonBack", "click ButtonProjects");
                OpenAProject();
                Assert.True(Player.Sees("[ButtonTransparency]"), Player.Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_HOST_OVERRIDES", online);
            }
        }

        [Fact]
        public void SignOutForgetsTheUserSignsInTheGuestAndClearsListAndScene()
        {
            StartAtProjects();
            SignIn("anna", "anna-pass");
            Do("click ButtonBack", "click ButtonProjects");
            Assert.True(Player.Sees("[Office Building]"));
            // With demos hidden, the list holds the user's five projects in its default order.
            Do("click ButtonFilter", "toggle ToggleDemoModels off", "click ButtonCloseFilter");
            ListIs("Private Archive, Office Building, Product Manual, Machine Hall, Garden Pavilion");
            OpenAProject();
            Assert.True(Player.Sees(" colour ("), Player.Screen);

            Do("click ButtonMenu", "click ButtonSettings", "click ButtonLogout");
            // Logout must remove the opened project's text from the screen and the saved user name
            // from the preferences.
            Assert.DoesNotContain(" colour (", Player.Screen);
            Assert.DoesNotContain("REXSHOW_USERNAME", Prefs);
            Do("click ButtonMenu", "click ButtonProjects");
            Assert.True(Player.Sees("[Demo House]"), Player.Screen);
            Assert.DoesNotContain("Office Building", Player.Screen);
            // The guest always sees the demos; the user's choice to hide them comes back with the user.
            SignIn("anna", "anna-pass");
            Do("click ButtonBack", "click ButtonProjects");
            ListIs("Private Archive, Office Building, Product Manual, Machine Hall, Garden Pavilion");
        }

        [Fact]
        public void ProjectListFiltersSortsHidesDemosKeepsTheChoicesAndReloadsOnPullDown()
        {
            StartAtProjects();
            SignIn("anna", "anna-pass");
            Do("click ButtonBack", "click ButtonProjects");
            Assert.True(Player.Sees("[Machine Hall]"), Player.Screen);
            // The filter toggles act as one choice: each toggle switched on replaces the previous
            // filter, as the lists below show.
            Do("click ButtonFilter", "toggle ToggleDemoModels off");
            ListIs("Private Archive, Office Building, Product Manual, Machine Hall, Garden Pavilion");
            // Sorting by name starts descending: 'Product Manual' comes before 'Private Archive'
            // because 'o' follows 'i'.
            Do("click ButtonCloseFilter", "click ButtonSort", "toggle ToggleSortFieldName on");
            ListIs("Product Manual, Private Archive, Office Building, Machine Hall, Garden Pavilion");
            Do("toggle ToggleSortOrderAscending on");
            ListIs("Garden Pavilion, Machine Hall, Office Building, Private Archive, Product Manual");
            Do("click ButtonCloseSort", "click ButtonFilter", "toggle ToggleFilterOwned on");
            ListIs("Garden Pavilion, Office Building, Private Archive");

            // The kept sort and filter make Garden Pavilion the first entry after the restart, and
            // the filter panel shows My projects ticked.
            StartAtProjects(keepData: true, first: "[Garden Pavilion]");
            ListIs("Garden Pavilion, Office Building, Private Archive");
            Do("click ButtonFilter");
            Assert.Contains("[x] My projects", Player.Screen);
            Do("toggle ToggleFilterReadShared on");
            ListIs("Machine Hall");
            Do("toggle ToggleFilterWriteShared on");
            ListIs("Product Manual");
            Do("toggle ToggleFilterAll on");
            ListIs("Garden Pavilion, Machine Hall, Office Building, Private Archive, Product Manual");
            // Dragging down by 600 reloads the list; it is empty at once, which is checked without
            // waiting, and then fills again by the same sort and filter.
            Do("click ButtonCloseFilter", "drag 0 -600");
            Assert.Equal("", Listed());
            ListIs("Garden Pavilion, Machine Hall, Office Building, Private Archive, Product Manual");
        }

        [Fact]
        public void SettingsShowTheVersionClearCachesKeepTheLanguageAndOpenTheLinks()
        {
            StartAtProjects();
            OpenAProject();
            Assert.True(Player.Sees(" colour ("), Player.Screen);
            // Opening a project stores files under filecache; at least one must exist before
            // Delete cache can show that it empties the folder at every depth and reports 0.00 MB.
            var cache = Path.Combine(Player.DataPath, "filecache");
            Assert.NotEmpty(Directory.GetFiles(cache, "*", SearchOption.AllDirectories));
            Do("click ButtonMenu", "click ButtonSettings");
            Assert.Contains("1.0.1", Player.Screen);
            Do("click ButtonDeleteCache");
            Assert.Empty(Directory.GetFiles(cache, "*", SearchOption.AllDirectories));
            Assert.Contains("[Delete cache (0.00 MB)]", Player.Screen);

            // The sign-up page is checked through Application.LastOpenedURL, and Facebook sign-in
            // only shows a notice.
            Do("click ButtonSignUp");
            Assert.Equal("https://app.example/registration/register", Application.LastOpenedURL);
            Do("click ButtonFacebook");
            Assert.True(Player.Sees("Facebook Login currently not supported"));

            Do("dropdown LanguageDropdown 0");
            Assert.Contains("LanguageDropdown: (Deutsch) | English", Player.Screen);
            Assert.Contains("[Mit Rex anmelden]", Player.Screen);
            Assert.Contains("[Cache löschen (0.00 MB)]", Player.Screen);
            // The German choice survives a restart with kept data, so the menu reads
            // Einstellungen.
            Player.Start(keepData: true);
            Do("click ButtonMenu");
            Assert.Contains("[Einstellungen] ButtonSettings", Player.Screen);
        }

        [Fact]
        public void SidebarOpensClosesWalksSubMenusEscapesBackThenClosesAndClosesOnSceneReset()
        {
            StartAtProjects();
            // Escape first goes back from Projects to the main menu, and only a second Escape
            // closes the sidebar.
            Do("key escape");
            Assert.Contains("== MainMenu", Player.Screen);
            Assert.DoesNotContain("== Projects", Player.Screen);
            Do("key escape");
            Assert.DoesNotContain("== Sidebar", Player.Screen);
            Do("click ButtonMenu", "click ButtonHelp");
            Assert.Contains("How it works", Player.Screen);
            Assert.Contains("Drag with one finger to turn the model.", Player.Screen);
            Do("click ButtonBack");
            Assert.Contains("== MainMenu", Player.Screen);
            Assert.DoesNotContain("How it works", Player.Screen);
            Do("click ButtonMenu");
            Assert.DoesNotContain("== Sidebar", Player.Screen);
            Do("click ButtonMenu", "click ButtonProjects");
            // Opening a project resets the scene, and the reset also closes the sidebar.
            OpenAProject();
            Assert.DoesNotContain("== Sidebar", Player.Screen);
        }
    }
}
