using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Viewer.Tests
{
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>The server replacement on a free loopback port, started once for all tests.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process server;

        public ServerFixture()
        {
            int port = Player.FreePort();
            var build = Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location);
            var configuration = new DirectoryInfo(build).Parent.Name;
            var dll = Path.Combine(Player.RepoRoot, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls http://127.0.0.1:" + port)
            {
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(dll)
            });
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Now listening"))
            {
            }
            Environment.SetEnvironmentVariable("UNITY_HOST_OVERRIDES", "rex.rexserver.example=http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    /// <summary>Starts the app the way the host does and drives it with the host's commands.</summary>
    public static class Player
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "viewer-tests-" + Environment.ProcessId);

        static Player()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        }

        /// <summary>A new start of the app; keepData keeps what the last start saved (a second launch).</summary>
        public static void Start(string platform = "linux", bool keepData = false, string deeplink = null)
        {
            Engine.Reset();
            if (!keepData && Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
            // App statics that a new process would have fresh.
            typeof(DeviceOrientationListener).GetProperty("CurrentDeviceOrientation").SetValue(null, DeviceOrientation.Portrait);
            Time.captureDeltaTime = 1f / 30f;
            App.Start(platform, deeplink);
        }

        public static string Do(params string[] commands)
        {
            return string.Concat(commands.Select(App.Execute));
        }

        public static string Screen => App.Describe();

        /// <summary>Runs frames until the screen shows the text.</summary>
        public static bool Sees(string text, float seconds = 10f)
        {
            return Engine.RunUntil(() => App.Describe().Contains(text), seconds);
        }

        /// <summary>Waits for the guest sign-in that follows the first connection check (its late answer would replace a user's sign-in).</summary>
        public static void SignedInAsGuest()
        {
            Assert.True(Engine.RunUntil(() => WebApiConnection.Instance?.LoginStatus == WebApiConnection.LoginStates.PromoLoggedIn, 10f));
        }

        /// <summary>Signs a user of the server's data in from the open sidebar's main menu, and goes back to it.</summary>
        public static void SignIn(string user)
        {
            Do("click ButtonSettings", "type InputUsername " + user, "type InputPassword " + user + "-pass", "click ButtonLogin");
            Assert.True(Sees("Logged in as"), Screen);
            Do("click ButtonBack");
        }

        /// <summary>The camera sees a QR code of the text in the middle of a screen-sized (1080x1920) image.</summary>
        public static void CameraSees(string text)
        {
            // 16 pixels a module: 4 in the quarter-size image the scanner reads.
            const int width = 1080, height = 1920, module = 16;
            var code = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 0, 0);
            var pixels = new byte[width * height];
            Array.Fill(pixels, (byte)255);
            int left = (width - code.Width * module) / 2, top = (height - code.Height * module) / 2;
            for (int y = 0; y < code.Height * module; y++)
            {
                for (int x = 0; x < code.Width * module; x++)
                {
                    if (code[x / module, y / module]) pixels[(top + y) * width + left + x] = 0;
                }
            }
            var path = Path.GetTempFileName();
            using (var file = File.Create(path))
            {
                new StbImageWriteSharp.ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.Grey, file);
            }
            Do("camera " + path);
            File.Delete(path);
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Viewer.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
