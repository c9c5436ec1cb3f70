/*
 * Collects the constants and paths used by the web client and the caches. These are the server
 * address built from the build settings, cache folders under the persistent data path, PlayerPrefs
 * key names, and a device-bound password.
 */
using System.IO;
using PelteRel.Rex.Utils;
using PelteRel.Rex.Web;
using System.Collections.Generic;
using UnityEngine;

using Assets.USecurity;

public static class WebApiConfiguration
{
    public const string RexServerPrefix = "https://";
    public const string RexServerPostfix = ".rexserver.example";

    /// <summary>
    /// Rebuilt on every read, placing BuildSettings' Server value between the fixed prefix and
    /// postfix.
    /// </summary>
    public static string RexServerAddress => RexServerPrefix + BuildSettings.Instance.Server + RexServerPostfix;

    public const string DevelopmentUserName = "DEV_USERNAME_PLACEHOLDER";
    public const string DevelopmentPassword = "DEV_PASSWORD_PLACEHOLDER";

    public const float FileCacheSize = 1024f; // MB
    public static readonly string FileCacheFolder = Path.Combine(Application.persistentDataPath, "filecache");
    /// <summary>
    /// Both the JSON folder and the list folder sit inside the file cache folder.
    /// </summary>
    public static readonly string JSONCacheFolder = Path.Combine(FileCacheFolder, "json");
    public static readonly string HistoryCacheFolder = Path.Combine(FileCacheFolder, "lists");

    public static List<string> FacebookPermissions = new List<string>() { "public_profile", "email" };

    public const string KeyUserName = "REXSHOW_USERNAME";
    public const string KeyDisplayedName = "REXSHOW_DISPLAYED_NAME";
    public const string KeyPassword = "REXSHOW_PASSWORD";

    /// <summary>
    /// This is used to store sensitive information locally instead of in plain text.
    /// </summary>
    private const string AESSecret = "AES_SECRET_PLACEHOLDER";
    /// <summary>
    /// Hashing the secret together with the device's unique identifier gives each device a
    /// different password, computed once when the class initializes.
    /// </summary>
    public static readonly string AESPassword = Md5.ComputeHash(AESSecret + SystemInfo.deviceUniqueIdentifier);
}
