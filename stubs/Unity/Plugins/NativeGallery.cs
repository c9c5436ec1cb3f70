// Stands in for the NativeGallery plug-in: saved images go to Application.persistentDataPath/Gallery/<album>/.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public delegate void MediaSaveCallback(string error);

    public static string GalleryPath => Path.Combine(Application.persistentDataPath, "Gallery");

    /// <summary>"{0}" in the file name becomes "" or, when that file exists, " 1", " 2", ...; the callback gets null on success.</summary>
    public static void SaveImageToGallery(byte[] mediaBytes, string album, string filenameFormatted, MediaSaveCallback callback = null)
    {
        string error = null;
        try
        {
            string folder = Path.Combine(GalleryPath, album);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, filenameFormatted.Replace("{0}", ""));
            for (int i = 1; filenameFormatted.Contains("{0}") && File.Exists(path); i++)
            {
                path = Path.Combine(folder, filenameFormatted.Replace("{0}", " " + i));
            }
            File.WriteAllBytes(path, mediaBytes);
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        callback?.Invoke(error);
    }
}
