/*
 * Keeps files under the platform cache directory in a folder per name, with one subfolder for the
 * current version. Construction runs Clean, which deletes every sibling version folder, or the
 * whole named folder when the version is null. Store and Load then work on files inside the
 * version folder through Persist, unencrypted.
 */
using UnityEngine;
using System;
using System.IO;
using android.app;

public class FileCache
{
    private string name;
    private string version;
    // Location of the cache on disk
    private string cachePath;
    /// <summary>
    /// Makes Clean do its work only once per instance.
    /// </summary>
    private bool cleaned;

    public FileCache(string name, string version)
    {
        this.name = name;
        this.version = version;

        cachePath = GetParentCacheDir() + "/" + this.name;
        Clean();
    }

    public static string GetParentCacheDir()
    {
        return Activity.current.getCacheDir();
    }

    public string GetPath()
    {
        return cachePath + "/" + version;
    }

    public void Clean()
    {
        // Only once
        if (cleaned)
            return;
        cleaned = true;

        if (!Directory.Exists(cachePath))
            return;

        // No version - delete this cache
        if (version == null)
        {
            try
            {
                Directory.Delete(cachePath, true);
            }
            catch { }
            return;
        }

        // Get rid of all dirs that incorrect versions
        foreach(string dir in Directory.GetDirectories(cachePath))
        {
            // Both separators are tested so either path style matches. With version "v2",
            // ".../name/v2" is kept and ".../name/v1" is deleted.
            if (!dir.EndsWith("/"+version) && !dir.EndsWith("\\"+version))
            {
                try
                {
                    Directory.Delete(dir, true);
                } catch { }
            }
        }
    }

    // Store a file in the cache
    public void Store(string fileName, Persist.SaveDataHandler handler)
    {
        string path = GetPath();
        // Creates any missing parent folders and does nothing if the path already exists.
        Directory.CreateDirectory(path);
        Persist.SaveDataToPath(path + "/" + fileName, handler, false);
    }

    // Load a file from the cache
    public bool Load(string fileName, Persist.LoadDataHandler handler)
    {
        return Persist.LoadDataFromPath(GetPath() + "/" + fileName, handler, false);
    }
}
