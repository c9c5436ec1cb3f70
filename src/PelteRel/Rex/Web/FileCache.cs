using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PelteRel.Rex.Web
{
	/// <summary>
	/// Keeps one file per URL in a folder, named by a hash of the URL. Only the folder's own files
	/// count, so caches in sub folders are left alone. With a size limit (MB, 0 = none) the oldest
	/// files are deleted once the total passes it.
	/// </summary>
	public class FileCache
	{
		private const float factorMB = 1f / (1024f * 1024f);

		private readonly long cacheSizeBytes;
		private readonly string cacheDirectory;

		public FileCache(float cacheSizeMB, string cacheDirectory)
		{
			cacheSizeBytes = (long)(cacheSizeMB / factorMB);
			this.cacheDirectory = cacheDirectory;
		}

		public float TotalCachedFileSizeMB => GetFiles().Sum(file => file.Length) * factorMB;

		public bool IsFileCached(string url) => File.Exists(GetPath(url));

		public string LoadFileText(string url) => IsFileCached(url) ? File.ReadAllText(GetPath(url)) : null;

		public byte[] LoadFileBytes(string url) => IsFileCached(url) ? File.ReadAllBytes(GetPath(url)) : null;

		public void StoreFileText(string url, string text) => StoreFileBytes(url, Encoding.UTF8.GetBytes(text));

		public void StoreFileBytes(string url, byte[] data)
		{
			var path = Path.GetFullPath(GetPath(url));
			Directory.CreateDirectory(cacheDirectory);
			File.WriteAllBytes(path, data);

			if (cacheSizeBytes <= 0)
				return;

			// Oldest first; the file just stored is kept.
			var files = GetFiles();
			long total = files.Sum(file => file.Length);
			foreach (var file in files.Where(file => file.FullName != path).OrderBy(file => file.LastWriteTimeUtc))
			{
				if (total <= cacheSizeBytes)
					break;
				total -= file.Length;
				file.Delete();
			}
		}

		public void ClearCache()
		{
			foreach (var file in GetFiles())
				file.Delete();
		}

		private FileInfo[] GetFiles()
		{
			var directory = new DirectoryInfo(cacheDirectory);
			return directory.Exists ? directory.GetFiles() : new FileInfo[0];
		}

		private string GetPath(string url)
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(url));
			return Path.Combine(cacheDirectory, Convert.ToHexString(hash).ToLowerInvariant());
		}
	}
}
