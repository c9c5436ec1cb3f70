using Assets.USecurity;
using Newtonsoft.Json;
using PelteRel.Rex.Web;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using UnityEngine;

public class ListCache<T> where T : class
{
    /// <summary>
    /// Converts bytes to megabytes: 2,097,152 bytes times this factor gives 2 MB.
    /// </summary>
    private const float factorMB = (1f / 1024f) / 1024f;

    /// <summary>
    /// Set by any change to the list, so Save skips the disk when nothing changed.
    /// </summary>
    private bool isDirty = false;

    private List<ListCacheContent<T>> listCacheEntries = new List<ListCacheContent<T>>();

    private readonly string filePrefix = string.Empty;

    public ListCache(string filePrefix)
    {
        this.filePrefix = filePrefix;
    }

    public ReadOnlyCollection<ListCacheContent<T>> Entries { get { return listCacheEntries.AsReadOnly(); } }

    public float TotalCachedFileSizeMB { get; private set; }

    public void Add(ListCacheContent<T> cacheEntry)
    {
        // The presence of a stored user name is the logged-in check; without one, nothing is
        // cached, since the file name depends on it.
        if (!PlayerPrefs.HasKey(WebApiConfiguration.KeyUserName))
        {
            Debug.Log("Not logged in, do not add to cache");
            return;
        }

        // Removing any entry with identical content first means that re-adding an item moves it to
        // the front instead of duplicating it.
        Delete(cacheEntry.StringContent);
        listCacheEntries.Insert(0, cacheEntry);
        isDirty = true;
    }

    public void Delete(RexProjectMetaDataV2 metaData)
    {
        // Matches only if the entry's content was stored from the same JSON that this
        // serialization produces.
        string serializedMetaData = JsonConvert.SerializeObject(metaData);
        Delete(serializedMetaData);
    }

    public void Delete(string content)
    {
        // With no match, FirstOrDefault yields null and Remove returns false, so the flag turns
        // true only on an actual removal and is never cleared here.
        isDirty |= listCacheEntries.Remove(listCacheEntries.FirstOrDefault(entry => { return entry.StringContent.Equals(content); }));
    }

    public void ClearCache()
    {
        isDirty = true;
        listCacheEntries.Clear();
        TotalCachedFileSizeMB = 0;
        // Every file in the history folder is removed, including the files of other users and
        // other prefixes, not just this cache's own file.
        if (!Directory.Exists(WebApiConfiguration.HistoryCacheFolder))
        {
            return;
        }

        DirectoryInfo directoryInfo = new DirectoryInfo(WebApiConfiguration.HistoryCacheFolder);
        foreach (var file in directoryInfo.EnumerateFiles())
        {
            file.Delete();
        }
    }

    public void Save()
    {
        if (!isDirty)
        {
            return;
        }

        if (!PlayerPrefs.HasKey(WebApiConfiguration.KeyUserName))
        {
            Debug.Log("Not logged in, do not save file");
            return;
        }

        if (!Directory.Exists(WebApiConfiguration.HistoryCacheFolder))
        {
            Directory.CreateDirectory(WebApiConfiguration.HistoryCacheFolder);
        }

        string resultHash = Md5.ComputeHash(filePrefix + PlayerPrefs.GetString(WebApiConfiguration.KeyUserName));

        try
        {
            // FileMode.Create truncates an existing file, so the file holds only the list just
            // written.
            using (Stream stream = File.Open(Path.Combine(WebApiConfiguration.HistoryCacheFolder, resultHash), FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(listCacheEntries));
                writer.Flush();
                // The flag is cleared only after a successful write and flush, so a failed write
                // is tried again on the next Save.
                isDirty = false;
            }
        }
        catch (IOException e)
        {
            Debug.LogError(e.Message);
        }

        // Measured over the whole history folder, not just this file, and recomputed even when the
        // write failed.
        TotalCachedFileSizeMB = GetCacheSizeBytes() * factorMB;
    }

    public bool Read()
    {
        if (!PlayerPrefs.HasKey(WebApiConfiguration.KeyUserName))
        {
            Debug.Log("Not logged in, cannot read history");
            return false;
        }

        string resultHash = Md5.ComputeHash(filePrefix + PlayerPrefs.GetString(WebApiConfiguration.KeyUserName));
        string finalPath = Path.Combine(WebApiConfiguration.HistoryCacheFolder, resultHash);

        if (!File.Exists(finalPath))
        {
            Debug.Log("No file found at " + finalPath);
            // A user without a file has no entries yet, so the last user's entries are dropped.
            listCacheEntries.Clear();
            return false;
        }

        try
        {
            using (Stream stream = File.Open(finalPath, FileMode.Open))
            using (StreamReader reader = new StreamReader(stream))
            {
                // A file containing JSON null deserializes to null, so an empty list is used
                // instead.
                listCacheEntries = JsonConvert.DeserializeObject<List<ListCacheContent<T>>>(reader.ReadToEnd()) ?? new List<ListCacheContent<T>>();
                return true;
            }
        }
        catch (IOException e)
        {
            Debug.LogError(e.Message);
            return false;
        }
        catch (JsonException e)
        {
            Debug.LogError(e.Message);
            return false;
        }
    }

    private long GetCacheSizeBytes()
    {
        long size = 0L;
        var directoryInfo = new DirectoryInfo(WebApiConfiguration.HistoryCacheFolder);
        if (directoryInfo.Exists)
        {
            foreach (var file in directoryInfo.GetFiles())
            {
                size += file.Length;
            }
        }
        return size;
    }
}

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class ListCacheContent<T> where T : class
{
    // Must be obfuscated because it's used in the filename directly
    [JsonProperty] private string name;
    [JsonProperty] private string content;

    [JsonConstructor]
    private ListCacheContent()
    {
    }

    public ListCacheContent(string name, T content)
    {
        Name = name;
        Content = content;
    }

    public string Name { get { return Security.DeobfuscateText(name); } private set { name = Security.ObfuscateText(value); } }
    public string StringContent { get { return Security.DeobfuscateText(content); } }

    public T Content
    {
        get
        {
            string decodedContent = Security.DeobfuscateText(content);
            if (typeof(T) != typeof(string))
            {
                // Each read deserializes anew, so a T other than string yields a fresh object on
                // every access, and changing that object leaves the stored content as it was.
                return JsonConvert.DeserializeObject<T>(decodedContent);
            }
            return (T)(object)decodedContent;
        }
        private set
        {
            string newContent;
            if (typeof(T) != typeof(string))
            {
                newContent = JsonConvert.SerializeObject(value);
            }
            else
            {
                newContent = (string)(object)value;
            }
            content = Security.ObfuscateText(newContent);
        }
    }
}
