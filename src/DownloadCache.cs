using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Simple cache for web downloads. Implements basic HTTP semantics.
/// Responses are only kept when the server sends caching headers; the
/// number of cached files is limited by the capacity.
/// Receiving HTTP 304 when a file is present will update that file's
/// validity without re-downloading.
/// </summary>
public class DownloadCache
{
    /// <summary>
    /// Metadata for one cached file, persisted as JSON next to the data file under the same name
    /// plus FILE_EXT. A zero partialStart and partialEnd means the whole file is cached.
    /// </summary>
    public class CacheFileInfo
    {
        public const string FILE_EXT = ".info";

        public string filename;
        public string uri;
        public string responseUri; // only present if it differs from uri
        public string contentType;
        public DateTime expiry; // only expires if bExpires is true
        public bool bExpires;
        public string etag;
        public DateTime lastModified = DateTime.MinValue;
        public int partialStart;
        public int partialEnd;  // (inclusive) == partialStart if entire file
        public int length; // full length of the file
        public LinkedListNode<CacheFileInfo> lruNode;

        public CacheFileInfo(string filename)
        {
            this.filename = filename;
            bExpires = false;
        }

        /// <summary>
        /// Only non-default fields are written, so a zero length, start or end is simply omitted
        /// and reads back as zero. Write failures are swallowed, which leaves any older meta file
        /// in place.
        /// </summary>
        public void SaveMeta(string path, bool encrypted)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>(1);
            if (uri != null)
                dict.Add("uri", uri);
            if (responseUri != null)
                dict.Add("responseUri", responseUri);
            if (contentType != null)
                dict.Add("contentType", contentType);
            if (bExpires)
                dict.Add("expires", DraranorHttp.DateString(expiry));
            if (etag != null)
                dict.Add("etag", etag);
            if (lastModified > DateTime.MinValue)
                dict.Add("lastModified", DraranorHttp.DateString(lastModified));
            if (length != 0)
                dict.Add("length", length);
            if (partialStart != 0)
                dict.Add("partialStart", partialStart);
            if (partialEnd != 0)
                dict.Add("partialEnd", partialEnd);
            try
            {
                Persist.WriteAllText(path + filename + FILE_EXT, MiniJSON.Json.Serialize(dict), encrypted);
            }
            catch { }
        }

        /// <summary>
        /// A missing or unreadable meta file leaves the record with defaults: no expiry, no
        /// validators, whole file.
        /// </summary>
        public void LoadMeta(string path, bool encrypted)
        {
            string filepath = path + filename + FILE_EXT;
            if (!File.Exists(filepath))
                return;
            try
            {
                Dictionary<string, object> dict = MiniJSON.Json.Deserialize(Persist.ReadAllText(filepath, encrypted)) as Dictionary<string, object>;
                object obj;
                if (dict.TryGetValue("uri", out obj))
                    uri = obj as string;
                if (dict.TryGetValue("responseUri", out obj))
                    responseUri = obj as string;
                if (dict.TryGetValue("contentType", out obj))
                    contentType = obj as string;
                // The mere presence of "expires" marks the entry as expiring. If the value can't
                // be parsed, expiry stays at DateTime.MinValue and the entry counts as already
                // expired.
                if (dict.TryGetValue("expires", out obj))
                {
                    bExpires = true;
                    if (obj is string)
                        DraranorHttp.TryParseDate(obj as string, out expiry); // previously we stored as ToString
                    else if (obj is long)
                        expiry = DateTime.FromFileTimeUtc((long)obj);
                }
                if (dict.TryGetValue("etag", out obj))
                    etag = obj as string;
                if (dict.TryGetValue("lastModified", out obj))
                    DraranorHttp.TryParseDate(obj as string, out lastModified);
                // MiniJSON returns integers as long, so the value is unboxed as long before
                // narrowing to int.
                if (dict.TryGetValue("length", out obj))
                    length = (int)(long)obj;
                if (dict.TryGetValue("partialStart", out obj))
                    partialStart = (int)(long)obj;
                if (dict.TryGetValue("partialEnd", out obj))
                    partialEnd = (int)(long)obj;
            }
            catch { }
        }

        public bool HasExpired()
        {
            return bExpires && DateTime.UtcNow >= expiry;
        }

        // Convert a requested byte-range from the external resource convention:
        // -ve values are invalid and will reject the range entirely
        // end = 0 means the entire data
        // end = obj size - 1 means to the last actual byte of data
        // Output is guaranteed to be within file bounds
        // Returns false when start or end is neg, end < start, or the length is unknown for end = 0
        public bool TryConvertRange(ref int start, ref int end)
        {
            // Example: with length 100, the range (10, 0) becomes (10, 99), (10, 500) is clamped
            // to (10, 99), and (50, 20) is rejected.
            if (start < 0 || end < 0)
                return false;

            if (end == 0)
            {
                if (length == 0)
                    return false;
                end = length - 1;
            }
            else
            {
                // When length is unknown (0), a nonzero end is kept as requested and is not
                // clamped.
                if (length > 0 && end >= length)
                    end = length - 1;
            }
            if (end < start)
                return false;

            return true; // converted
        }

        // use external range definition
        public bool CanSatisfyRange(int start, int end)
        {
            // special case, full file and that's what's cached
            if (partialStart == 0 && partialEnd == 0)
                return true;

            // Only called for partial entries, so both ends must fall inside the stored inclusive
            // span.
            if (!TryConvertRange(ref start, ref end))
                return false;

            return partialStart <= start && end <= partialEnd;
        }
    }


    private string name;

    // Base location of the cache on disk
    public string cachePath { get; private set; }

    // capacity in number of files (-1 for unlimited)
    private int capacity;

    // encrypt data at rest
    private bool encrypted;

    public const string DATA_FILE_EXT = ".data";

    LinkedList<CacheFileInfo> filesLru;
    Dictionary<string, CacheFileInfo> filesDict;

    public int FileCount { get { return filesDict.Count; } }
    public IEnumerable<string> FileNames { get { return filesDict.Keys; } }

    public Action<string> onRemoveFile;

    /// <summary>
    /// A capacity of -1 or 0 disables LRU tracking entirely, so Clean never evicts. Init must run
    /// before Clean so that existing files count toward the cap.
    /// </summary>
    public DownloadCache(string name, bool useTemporaryCache, int capacity=-1, bool encrypt=false)
    {
        this.name = name;
        this.capacity = capacity;
        this.encrypted = encrypt;

        string dataDir = useTemporaryCache ? GetTemporaryCacheDirectory() : GetPersistantDataDirectory();

        cachePath = dataDir + "/" + this.name + "/";

        Init();
        Clean();
    }

    bool EnsureDirectory()
    {
        try
        {
            if (!Directory.Exists(cachePath))
                Directory.CreateDirectory(cachePath);
            return true;
        }
        catch { }
        return false;
    }

    public static string GetTemporaryCacheDirectory()
    {
        return android.app.Activity.current.getCacheDir();
    }
    public static string GetPersistantDataDirectory()
    {
        return android.app.Activity.current.getFilesDir();
    }

    public string GetPath(string filename)
    {
        return cachePath + filename + DATA_FILE_EXT;
    }

    void Init()
    {
        // The dictionary capacity is only a sizing hint; 1 is used when the cache is unlimited.
        filesDict = new Dictionary<string, CacheFileInfo>(this.capacity == -1 ? 1 : this.capacity);
        if (this.capacity > 0)
            filesLru = new LinkedList<CacheFileInfo>();

        try
        {
            if (!Directory.Exists(cachePath))
                return;
            
            // Build meta information into dictionary first.
            string[] allfiles = Directory.GetFiles(cachePath, "*", SearchOption.TopDirectoryOnly);
            foreach (var f in allfiles)
            {
                if (f.EndsWith(DATA_FILE_EXT))
                {
                    // Length/range is stored in meta, not filename, so we can simplify filenames
                    // and be able to find a cached resource with a variety of requested ranges (later)
                    int substrlen = f.Length - cachePath.Length - DATA_FILE_EXT.Length;
                    CacheFileInfo cfi = new CacheFileInfo(f.Substring(cachePath.Length, substrlen));
                    cfi.LoadMeta(cachePath, encrypted);
                    filesDict.Add(cfi.filename, cfi);
                }
            }

            // Without an LRU list, no lruNode is set, and RemoveFile and SetFileUsed rely on that
            // null.
            if (this.capacity <= 0)
                return; // no need to sort

            // since last access time is generally a much more reliable sorter
            // (files can stay around a while after being rarely touched)
            // we'll sort the files in our doubly-linked list by last access time
            List<KeyValuePair<DateTime, CacheFileInfo>> sorted = new List<KeyValuePair<DateTime, CacheFileInfo>>(filesDict.Count);
            foreach (var cfi in filesDict.Values)
            {
                var lastAccess = File.GetLastAccessTimeUtc(GetPath(cfi.filename));
                sorted.Add(new KeyValuePair<DateTime, CacheFileInfo>(lastAccess, cfi));
            }
            sorted.Sort((a, b) => a.Key.CompareTo(b.Key)); // ascend: older files at head, evicted first
            foreach (var kv in sorted)
            {
                kv.Value.lruNode = filesLru.AddLast(kv.Value);
            }
        }
        catch
        {

        }

    }

    // Clean up the cache by removing old entries
    // this is called after Init() or new files are added
    void Clean()
    {
        // for now just blindly remove LRU entries consistent with obeying the count cap
        if (filesLru != null)
        {
            // Evicts from the head of the list until the count fits. Head entries are the least
            // recently used ones, because SetFileUsed moves touched entries to the tail.
            while (filesLru.Count > this.capacity)
                RemoveFile(filesLru.First.Value);
        }
    }

    // Get the cached meta file info record for a file, or null if not present
    public CacheFileInfo GetFileInfo(string filename)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(filename, out cfi))
            return cfi;
        
        return null;
    }

    // Mark a file as being recently used so it wont be deleted
    void SetFileUsed(CacheFileInfo cfi)
    {
        if (filesLru == null)
            return;

        // The same node is reused, so the lruNode reference stored in the info record stays valid.
        filesLru.Remove(cfi.lruNode);
        filesLru.AddLast(cfi.lruNode);
    }

    // Mark a file as being recently used by name, creating it if it doesn't exist
    public CacheFileInfo SetFileUsed(string name)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(name, out cfi))
            SetFileUsed(cfi);
        else
        {
            cfi = new CacheFileInfo(name);
            filesDict.Add(cfi.filename, cfi);
            if (filesLru != null)
            {
                cfi.lruNode = filesLru.AddLast(cfi);
                // A new entry can push the count over capacity. Clean may then evict the head, but
                // never this entry just added at the tail, unless the capacity is 0, which never
                // reaches here.
                Clean();
            }
        }

        return cfi;
    }

    void RemoveFile(CacheFileInfo cfi)
    {
        string filepath = GetPath(cfi.filename);

        // The callback runs before deletion, so a listener can still read the file.
        if (onRemoveFile != null)
            onRemoveFile(filepath);

        if (cfi.lruNode != null)
            filesLru.Remove(cfi.lruNode);
        filesDict.Remove(cfi.filename);
        try
        {
            if (File.Exists(filepath))
                File.Delete(filepath);
            if (File.Exists(cachePath + cfi.filename + CacheFileInfo.FILE_EXT))
                File.Delete(cachePath + cfi.filename + CacheFileInfo.FILE_EXT);
        }
        catch { }
    }

    public void RemoveFile(string name)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(name, out cfi))
            RemoveFile(cfi);

    }

    // Copy an external file into the cache
    // Will not write caching info for validity (just marks it as being accessed)
    public void CopyFrom(string filename, string origin)
    {
        // The old meta is deleted so the copied file is treated as a full, non-expiring entry. Its
        // in-memory record, however, is kept if one already exists.
        string dest = GetPath(filename);
        try
        {
            if (File.Exists(cachePath + filename + CacheFileInfo.FILE_EXT))
                File.Delete(cachePath + filename + CacheFileInfo.FILE_EXT);
            EnsureDirectory();
            
            File.Copy(origin, dest, true);

            SetFileUsed(filename);
        }
        catch { }
    }

    // Copy a cache file to an external location
    public void CopyTo(string filename, string dest)
    {
        try
        {
            File.Copy(GetPath(filename), dest, true);
            SetFileUsed(filename);
        }
        catch { }
    }

    // MD5 the URI to get a name we can use in the local file system
    string GetHashFromUri(string uri)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(uri));

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
                builder.Append(bytes[i].ToString("x2"));

            return builder.ToString();
        }
    }

    // Turn a cache control string into key-value pairs
    Dictionary<string, string> ParseCacheControl(string value)
    {
        // split on comma, then on '='
        var elements = value.Split(',');
        var dict = new Dictionary<string, string>(elements.Length);
        foreach(var el in elements)
        {
            // Directives and values are lowercased, so quoted values such as ETag-like tokens lose
            // their case. Trailing tokens with no name become empty keys.
            var kvpair = el.Trim(' ', '\t').ToLowerInvariant();
            int valueIdx = kvpair.IndexOf('=');
            if (valueIdx >= 0)
            {
                string val = kvpair.Substring(valueIdx + 1);
                // An empty value after '=' makes val[0] throw, and the exception propagates to the
                // caller.
                if (val[0] == '"' && val[val.Length - 1] == '"')
                    val = val.Substring(1, val.Length - 2);
                dict[kvpair.Substring(0, valueIdx)] = val;
            }
            else
                dict[kvpair] = null;

        }
        return dict;
    }

    // If this is a server response with caching information (HTTP semantics)
    // we'll store it and add this download to the cache
    bool TryStoreCacheInfo(DraranorHttp http, string uri, string filename)
    {
        DateTime responseTime;
        // Use the server's Date header if present, otherwise the local UTC time
        if (http.response.GetResponseHeader("Date") is string hdr && DraranorHttp.TryParseDate(hdr, out responseTime)) {}
        else
            responseTime = DateTime.UtcNow;

        bool cached = false;
        bool expires = false;
        bool expiresExplicit = true;
        DateTime expiryDate = DateTime.MinValue;

        string cacheHdr = http.response.Headers["Cache-Control"];
        if (cacheHdr != null)
        {
            // Process cache-control directives
            var ccinfo = ParseCacheControl(cacheHdr);
            cached =  ccinfo.ContainsKey("public") || ccinfo.ContainsKey("private");
            // For simple implementation, treat either as same (no user agent / proxy distinction)
            // max-age trumps Expires header
            if (ccinfo.TryGetValue("max-age", out string maxage))
            {
                cached = true;
                expires = true;
                UInt64 maxAgeSeconds;
                if (UInt64.TryParse(maxage, out maxAgeSeconds))
                    expiryDate = responseTime.AddSeconds(maxAgeSeconds);

            }
            // The most reliable way to know whether we can keep it forever is immutable
            if (ccinfo.ContainsKey("immutable"))
            {
                // expiresExplicit ends up in bExpires, so immutable makes the entry never expire,
                // even when max-age is present.
                expiresExplicit = false;
            }
            // no-cache, must-revalidate and no-store are all treated as not caching
            if (ccinfo.ContainsKey("no-cache") || ccinfo.ContainsKey("must-revalidate") || ccinfo.ContainsKey("no-store"))
            {
                cached = false;
            }

        }

        // No Cache-Control header, or one of public or private without max-age, falls through to
        // Expires. A header carrying only unknown directives leaves cached false.
        if (cacheHdr == null || (cached && !expires))
        {
            // Consider Expires header when no cache-control was found or it gave no max-age
            // Expiry time in GMT
            if (http.response.Headers["Expires"] is string expiry)
            {
                cached = true;
                if (DraranorHttp.TryParseDate(expiry, out expiryDate))
                    // an Expires more than a year in the future is not treated as expiring
                    expiresExplicit = expiryDate < DateTime.UtcNow.AddDays(365);
            }
        }

        // A response that can't be cached also evicts any older copy, so stale data is never
        // served in its place.
        if (!cached)
        {
            RemoveFile(filename);
            return false;
        }
        
        // Still OK, different scenarios that we are happy with:
        // 200 => fresh data, store & redirect
        // 206 => partial data, store & redirect
        // 304 => re-validated OK, reset time (we are up to date)

        var statusCode = http.response.StatusCode;
        int partialStart = 0, partialEnd = 0, completeLen = 0;
        if (statusCode == System.Net.HttpStatusCode.PartialContent)
        {
            // Range response, check content-range header even though we requested the range
            try
            {
                var numStyle = NumberStyles.None;
                var crHdr = http.response.GetResponseHeader("Content-Range");
                // format: "bytes start-end/length", where length may be "*"
                int dashIdx = crHdr.IndexOf('-', 6);
                int slashIdx = crHdr.IndexOf('/', dashIdx);
                partialStart = int.Parse(crHdr.Substring(6, dashIdx - 6), numStyle);
                partialEnd = int.Parse(crHdr.Substring(dashIdx + 1, slashIdx - dashIdx - 1), numStyle);
                var lenStr = crHdr.Substring(slashIdx + 1);
                if (lenStr != "*")
                    completeLen = int.Parse(lenStr, numStyle);
                if (partialEnd < partialStart)
                    return false; // invalid download, don't cache

                if (completeLen != 0 && completeLen <= partialEnd)
                    return false; // also invalid, can't even have full download within this range
            }
            catch
            {
                // Invalid
                return false;
            }

        }

        EnsureDirectory();

        // technically incorrect but forces us to see the file in the most recent set
        CacheFileInfo cfi = SetFileUsed(filename);
        cfi.uri = uri;
        var respUri = http.response.ResponseUri.ToString();
        if (respUri != uri)
            cfi.responseUri = respUri;

        if (http.response.ContentType != null)
            cfi.contentType = http.response.ContentType;

        // Keep the previous last-modified only on 304
        if (statusCode != System.Net.HttpStatusCode.NotModified)
            cfi.lastModified = DateTime.MinValue;

        // Get last-modified if it's available
        string lastModifiedHdr = http.response.GetResponseHeader("Last-Modified");
        if (!string.IsNullOrEmpty(lastModifiedHdr))
            DraranorHttp.TryParseDate(lastModifiedHdr, out cfi.lastModified);

        string etag = http.response.GetResponseHeader("ETag");
        if (!string.IsNullOrEmpty(etag))
            cfi.etag = etag;

        cfi.bExpires = expiresExplicit;
        cfi.expiry = expiryDate;

        if (statusCode == System.Net.HttpStatusCode.PartialContent)
        {
            // only way to be sure everything is consistent
            cfi.partialStart = partialStart;
            cfi.partialEnd = partialEnd;
            cfi.length = completeLen;
        }
        else if (statusCode != System.Net.HttpStatusCode.NotModified)
        {
            // Full response: whole file, length from the response
            cfi.partialStart = 0;
            cfi.partialEnd = 0;
            // ContentLength is -1 when unknown, which is then stored as the length.
            cfi.length = (int)http.response.ContentLength;
        }
        // otherwise unchanged start-end and length

        cfi.SaveMeta(cachePath, encrypted);

        return true;
    }

    bool IsValidPartial(DraranorHttp http)
    {
        if (http.response == null || http.response.StatusCode != System.Net.HttpStatusCode.PartialContent)
            return false;

        var crHdr = http.response.GetResponseHeader("Content-Range");
        return crHdr != null && crHdr.StartsWith("bytes ");
    }

    class PendingRequest
    {
        public DraranorHttp http;
        public Action<DraranorHttp, bool> onCompletion;
    }
    Dictionary<string, PendingRequest> pendingFetches = new Dictionary<string, PendingRequest>();

    /// <summary>
    /// onCompletion receives (null, true) when the cached file should be read. It receives (http,
    /// false) for fresh network data, and (null, false) when there is no usable data.
    /// </summary>
    void FetchToCache(string filename, string uri, int rangeStart, int rangeEnd, Action<DraranorHttp, bool> onCompletion)
    {
        CacheFileInfo cacheInfo;
        var cacheCanSatisfy = false;
        if (filesDict.TryGetValue(filename, out cacheInfo))
        {
            // Check expiry
            cacheCanSatisfy = cacheInfo.CanSatisfyRange(rangeStart, rangeEnd);
            if (cacheCanSatisfy && !cacheInfo.HasExpired())
            {
                try
                {
                    SetFileUsed(cacheInfo);
                    onCompletion(null, true); // cached is good, no HTTP request made
                }
                catch { }
                return;
            }
            // otherwise expired, we need to make request
            // although it may come back with 304 which will let us use the cached
            // copy and update its timestamps
        }

        // Piggyback on pending requests
        PendingRequest req;
        // Concurrent requests for the same filename share one HTTP request. They all receive the
        // first request's range outcome, even if their own ranges differ.
        if (pendingFetches.TryGetValue(filename, out req))
        {
            req.onCompletion += onCompletion;
            return;
        }

        // Otherwise we either don't have a version, or the version we have has expired
        req = new PendingRequest();
        req.onCompletion += onCompletion;

        pendingFetches.Add(filename, req);

        System.Net.HttpWebRequest r = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
        r.Method = "GET";

        // Send If-Modified-Since or If-None-Match if we have that info
        // so that we can reset the timestamps (a 304 response will be sent)
        // doesn't necessarily mean we will be able to cache the final response
        // in fact we definitely might not if they changed caching headers
        if (cacheCanSatisfy)
        {
            if (cacheInfo.lastModified > DateTime.MinValue)
                r.IfModifiedSince = cacheInfo.lastModified;
            if (cacheInfo.etag != null)
                r.Headers.Add("If-None-Match", cacheInfo.etag);
        }

        if (rangeStart != 0 || rangeEnd != 0)
        {
            // An end of 0 means open-ended, so only the start is sent and the request reads "from
            // start to EOF".
            if (rangeEnd == 0)
                r.AddRange(rangeStart);
            else
                r.AddRange(rangeStart, rangeEnd);
        }

        req.http = DraranorHttp.Request(r, null, null);
        req.http.onResponse = http =>
        {
            // The entry is removed first, so a new fetch started inside a callback creates a fresh
            // request instead of joining this finished one.
            pendingFetches.Remove(filename);
            if (http.errorMessage != null && IsValidPartial(http))
            {
                // A valid partial response is accepted even if an error was reported
                http.errorMessage = null;
            }
            if (http.errorMessage != null || (http.bytes == null && http.text == null))
            {
                // Failed, empty, or a 304 because our cached response is still fine.
                if (cacheInfo != null)
                {
                    // 304? then update the timestamps so it will be cached for longer
                    if (http.response != null && http.response.StatusCode == System.Net.HttpStatusCode.NotModified)
                        TryStoreCacheInfo(http, uri, filename);

                    // On failure, an expired but range-covering copy is still served.
                    req.onCompletion(null, cacheCanSatisfy && filesDict.ContainsKey(filename)); // serve network failed; with whether cached is ok
                }
                else
                    // no cached file, all we know is network failed
                    req.onCompletion(null, false); // network failed, don't load from cache
                return;
            }

            try
            {
                // The meta file is written before the data file. A crash between the two can leave
                // meta pointing at older data.
                if (TryStoreCacheInfo(http, uri, filename))
                {
                    // File saved, store file in file cache
                    EnsureDirectory();
                    if (http.bytes != null)
                        Persist.WriteAllBytes(GetPath(filename), http.bytes, encrypted);
                    else
                        Persist.WriteAllText(GetPath(filename), http.text, encrypted);
                }
                // else don't cache, at least we can download it on demand
            }
            catch (Exception)
            {
            }

            req.onCompletion(http, false);
        };

    }

    private const string RESOURCE_URI_PROTOCOL = "res:";

    bool IsResourceUri(string uri)
    {
        return (uri.StartsWith(RESOURCE_URI_PROTOCOL));
    }

    void LoadFromResources<T>(string uri, Action<T> onCompletion) where T : UnityEngine.Object
    {
        string path = uri.Substring(RESOURCE_URI_PROTOCOL.Length);
        var req = UnityEngine.Resources.LoadAsync<T>(path);
        Global.After(req, () => { onCompletion(req.asset as T); });
    }
    public void FetchBytes(string uri, Action<byte[]> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<TextAsset>(uri, (asset) => onCompletion(asset != null ? asset.bytes : null) );
            return;
        }

        FetchBytes(GetHashFromUri(uri), uri, onCompletion);
    }
    public void FetchBytes(string filename, string uri, Action<byte[]> onCompletion)
    {
        FetchToCache(filename, uri, 0, 0, (DraranorHttp http, bool useCached) =>
        {
            if (useCached)
                Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
            else if (http != null)
                onCompletion(http.bytes);
            else
                onCompletion(null);
        });
    }
    public void FetchBytes(string filename, string uri, int rangeStart, int rangeEnd, Action<byte[]> onCompletion)
    {
        if (filename == null)
            filename = GetHashFromUri(uri);

        FetchToCache(filename, uri, rangeStart, rangeEnd, (DraranorHttp http, bool useCached) =>
        {
            int start = rangeStart, end = rangeEnd;
            if (useCached)
            {
                if (rangeStart == 0 && rangeEnd == 0)
                {
                    // full download
                    Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
                }
                else
                {
                    // partial, read the requested range from the cache file
                    // if the range can't be provided, we just return null
                    if (!filesDict[filename].TryConvertRange(ref start, ref end))
                        onCompletion(null);
                    else
                        Persist.ReadByteRangeAsync(GetPath(filename), start - filesDict[filename].partialStart, end - start + 1, onCompletion);
                }
            }
            else if (http != null && http.bytes != null)
            {
                // If this is a ranged file we already downloaded we need to sub-range it manually
                if (rangeStart == 0 && rangeEnd == 0)
                    // full download was returned
                    onCompletion(http.bytes);
                else if (http.response.StatusCode == System.Net.HttpStatusCode.PartialContent)
                    // Succeeded with range, it was returned
                    onCompletion(http.bytes);
                else
                {
                    // Full file returned but we explicitly asked for a range
                    byte[] bytes = null;
                    // Reached on a 200 to a ranged request. The range is converted against the
                    // received bytes.
                    if (new CacheFileInfo(filename) { length = http.bytes.Length }.TryConvertRange(ref start, ref end))
                    {
                        bytes = new byte[end - start + 1];
                        Array.ConstrainedCopy(http.bytes, start, bytes, 0, bytes.Length);
                    }

                    onCompletion(bytes);
                }
            }
            else
                onCompletion(null);
        });
    }

    public void FetchText(string uri, Action<string> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<TextAsset>(uri, (asset) => onCompletion(asset != null ? asset.text : null));
            return;
        }

        FetchText(GetHashFromUri(uri), uri, onCompletion);
    }
    public void FetchText(string filename, string uri, Action<string> onCompletion)
    {
        FetchToCache(filename, uri, 0, 0, (DraranorHttp http, bool useCached) =>
        {
            if (useCached)
                Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
            else if (http != null)
                onCompletion(http.text);
            else
                onCompletion(null);
        });
    }
    // Reads the cached text from disk if the cache holds the whole file
    public void FetchCachedText(string filename, Action<string> onCompletion)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(filename, out cfi) && cfi.CanSatisfyRange(0, 0))
            Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
        else
            onCompletion(null);
    }

    // Cache weak references to textures
    // Don't keep these in memory/file cache, as they eat up
    // memory, and the correct way to render is as a sprite, which
    // is much lighter-weight than a full texture
    Dictionary<string, WeakReference> textureCache = new Dictionary<string, WeakReference>();

    public void FetchSprite(string uri, Action<Sprite> onCompletion)
    {
        if (IsResourceUri(uri))
        {
            LoadFromResources<Sprite>(uri, onCompletion);
            return;
        }

        // Need the filename but we're just using our un-typed base file download
        FetchSprite(GetHashFromUri(uri), uri, onCompletion);
    }

    public void FetchSprite(string filename, string uri, Action<Sprite> onCompletion)
    {
        // sprites use texture caching
        WeakReference wr = null;
        // The key is the uri, not the filename, so two filenames for one uri share a texture.
        if (textureCache.TryGetValue(uri, out wr))
        {
            var tex = wr.Target as Texture2D;
            if (tex == null)
                textureCache.Remove(uri);
            else
            {
                onCompletion(CreateSprite(tex));
                return;
            }
        }

        // load texture
        FetchBytes(filename, uri, (byte[] bytes) => {
            if (bytes == null)
            {
                onCompletion(null);
                return;
            }

            // The 2x2 size is a placeholder, and LoadImage resizes the texture to the image's
            // size.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            // A concurrent fetch of the same uri may already have inserted the key; it is replaced.
            textureCache[uri] = new WeakReference(tex);
            onCompletion(CreateSprite(tex));
        });


    }

    public static Sprite LoadSprite(byte[] bytes)
    {
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);
        return CreateSprite(tex);
    }

    public static Sprite CreateSprite(Texture2D tex)
    {
        Rect rect = new Rect(0.0f, 0.0f, tex.width, tex.height);
        // A zero pivot anchors the sprite at its bottom-left corner.
        Vector2 pivot = Vector2.zero;
        return Sprite.Create(tex, rect, pivot);
    }
}
