/*
 * Keeps the downloadable rules and localization files in persistent storage in step with a server
 * lookup table of asset versions. UpdateData asks the network layer for that table, and
 * OnUpdateData parses it. OnUpdateData then compares it with the local table from
 * GetLocalAssetsLUT and starts the DownloadAndSave coroutine for new or changed entries. A failed
 * request, a table with no changes and a finished download each end in EndDownload, which saves
 * the server table only on success and raises onDataUpdated. The parsed server table and its first
 * key, kept in static state, let ObtainAssetURL build file URLs later, while download attempts
 * queue debug records until Debug_Report sends them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SimpleJSON;

public class ResourceLoader
{
    /// <summary>
    /// Outcome passed to onDataUpdated: OnUpdateData uses REQUEST_FAILED for a non-200 response and
    /// OTHER for a table that does not parse as a JSON object, and DownloadAndSave sets the empty,
    /// corrupt and disk-full cases.
    /// </summary>
    public enum EDownloadErrorType
    {
        NONE,
        REQUEST_FAILED,
        DISK_FULL,
        EMPTY_FILE,
        CORRUPT_FILE,
        OTHER
    }
    
    public delegate void OnDataUpdated(bool thereWasAnError, EDownloadErrorType type);
    
    /// <summary>
    /// Static subscriber list, raised by EndDownload at the end of each update run that reaches it.
    /// </summary>
    public static OnDataUpdated onDataUpdated;
    /// <summary>
    /// Raw server table text from the last OnUpdateData; EndDownload writes it to disk only when
    /// the run had no error.
    /// </summary>
    public static string downloadedAssetsLUTinJSON = "{}";
    
    /// <summary>
    /// Files still to fetch in the current run; DownloadAndSave decrements it once per file,
    /// whether the file succeeded or not.
    /// </summary>
    public static int numToDownload;
    public static int maxToDownload;
    /// <summary>
    /// Expected byte size of the request in flight, taken from the table (gzip or plain size); it
    /// is 0 for entries given as a bare version number.
    /// </summary>
    public static int currentRequestSize;
    /// <summary>
    /// WWW request in flight; DownloadAndSave clears it after the last file.
    /// </summary>
    private static WWW request;

    /// <summary>
    /// Parsed server table from the last OnUpdateData, keyed by relative file path.
    /// </summary>
    private static Dictionary<string, AssetInfo> assetsLUT;    
    /// <summary>
    /// First key of the server table's root object, used as the URL base for downloads and
    /// ObtainAssetURL.
    /// </summary>
    private static string lastServerPrefix = string.Empty;
    private static bool log = true;
    /// <summary>
    /// Debug records queued by the Debug_Track methods and cleared by Debug_Report.
    /// </summary>
    private static List<DebugData> debugDatas;

    public static string GetSavedAssetsLUTsFilePath()
    {
        return Application.persistentDataPath + "/latestAssetsLUT";
    }

    /// <summary>
    /// Fraction of files finished: with maxToDownload 4 and numToDownload 1 this gives (4 - 1) / 4
    /// = 0.75. It returns 0 before any run so there is no division by zero.
    /// </summary>
    public static float GetProgess()
    {
        return maxToDownload > 0 ? ((float)maxToDownload - numToDownload) / (float)maxToDownload : 0f;
    }

    public static float GetCurrentDownloadTotalSize()
    {
        return currentRequestSize;
    }

    public static float GetCurrentDownloadDownloadedSize()
    {
        // Bytes received so far for the request in flight, or 0 when no download is running.
        return request != null ? request.bytesDownloaded : 0;
    }

    //------------------------------------------------------------------------//
    // INTERNAL CODE                                                          //
    //------------------------------------------------------------------------//
    public static void ResetData()
    {
        // Removes the saved server table and the data folders, so the next GetLocalAssetsLUT falls
        // back to the built-in table alone and every matching entry is downloaded again. The
        // folders are checked first because Directory.Delete throws on a missing directory, while
        // File.Delete does not throw for a missing file.
        File.Delete(GetSavedAssetsLUTsFilePath());

        if (Directory.Exists(Application.persistentDataPath + "/rules"))
        {
            Directory.Delete(Application.persistentDataPath + "/rules", true);
        }

        if (Directory.Exists(Application.persistentDataPath + "/localization"))
        {
            Directory.Delete(Application.persistentDataPath + "/localization", true);
        }

        if (Directory.Exists(Application.persistentDataPath + "/" + AssetLoader.GetAssetLoaderPlatform()))
        {
            Directory.Delete(Application.persistentDataPath + "/" + AssetLoader.GetAssetLoaderPlatform(), true);
        }
    }
    
    public static void UpdateData()
    {
        Log("Requesting assetsLUT file...");
        // The response comes back asynchronously through the OnUpdateData callback.
        InstanceManager.RequestNetwork.UpdateAssets(OnUpdateData);
    }
    
    public static void OnUpdateData(string response, string cmd, string responseStatus)
    {
        // Any status other than the string "200" counts as a failed request, and nothing is parsed
        // or downloaded.
        if (responseStatus != "200")
        {
            EndDownload(true, EDownloadErrorType.REQUEST_FAILED);
            return;
        }
        Log("Requesting assetsLUT file... DONE, processing...");
        InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.PREPROCESS, false);
        
        // Only table entries whose keys start with one of these prefixes are candidates for
        // download; other entries, such as bundles, are ignored here.
        List<string> prefixs = new List<string>();
        prefixs.Add("rules/");
        prefixs.Add("localization/");
        
        // Save for later use
        downloadedAssetsLUTinJSON = response;
        
        // Parse asset version lut
        JSONClass json = null;
        // A parse exception and a root that is not a JSON object both end as null and are reported
        // as OTHER.
        try
        {
            json = JSON.Parse(response) as JSONClass;
        }
        catch (Exception)
        {
            json = null;
        }
        if (json == null)
        {
            EndDownload(true, EDownloadErrorType.OTHER);
            return;
        }
        
        // Get path prefix for later
        lastServerPrefix = string.Empty;
        if (json != null)
        {
            InstanceManager.Instance.tempAssetsLUT = json;
            
            // The root object is expected to map a URL prefix to the file table, as in {prefix:
            // {path: info}}, so the first root key becomes the download base.
            Dictionary<string, JSONNode>.KeyCollection.Enumerator i = json.m_Dict.Keys.GetEnumerator(); 
            i.MoveNext();
            lastServerPrefix = i.Current;
            Log("assetsLUT: URL assets prefix: " + lastServerPrefix);
        }
        
        Log("assetsLUT: downloaded from server: " + json.ToString());
        
        // Assets LUT resource (default)
        assetsLUT = ParseAssetsLUT(json);
        
        // Check already updated local build with the downloaded sever version
        Dictionary<string, AssetInfo> lutAlreadyUpdated = GetLocalAssetsLUT();
        
        // Compare against downloaded from the server
        Dictionary<string, AssetInfo> assetsToUpdate = new Dictionary<string, AssetInfo>();
        
        // Example: if "rules/a.json" is version 3 locally and 4 on the server, it is queued; if it
        // is missing locally it is queued; if both say 4 it is skipped. The test is inequality, so
        // a lower server version also triggers a download.
        foreach (KeyValuePair<string, AssetInfo> element in assetsLUT)
        {
            bool doUpdate = false;
            
            foreach (string prefix in prefixs)
            {
                if (element.Key.StartsWith(prefix))
                {
                    doUpdate = true;
                    break;
                }
            }

            // Keys that resolve outside persistentDataPath, such as ones containing "..", are
            // logged and never downloaded.
            if (doUpdate && !IsInsideDataFolder(Application.persistentDataPath + "/" + element.Key))
            {
                LogError("Skipping asset outside data folder: " + element.Key);
                doUpdate = false;
            }

            if (doUpdate)
            {
                if (lutAlreadyUpdated.ContainsKey(element.Key))
                {
                    if (lutAlreadyUpdated[element.Key].version != element.Value.version)
                    {
                        Log("'" + element.Key + "' needs to be updated... version '" + lutAlreadyUpdated[element.Key].version + "' to '" + element.Value.version + "'");
                        assetsToUpdate.Add(element.Key, element.Value);
                    }
                }
                else
                {
                    Log("'" + element.Key + "' not found locally... will be downloaded... version '" + element.Value.version + "'");
                    assetsToUpdate.Add(element.Key, element.Value);
                }
            }
        }
        
        // START Download
        if (assetsToUpdate.Count > 0)
        {
            Log(assetsToUpdate.Count + " assets changes FOUND. UPDATE Start...");
            // The coroutine runs on the RequestNetwork component, because this static class cannot
            // start coroutines itself.
            InstanceManager.RequestNetwork.StartCoroutine(DownloadAndSave(assetsToUpdate, lastServerPrefix));

        }
        else
        {
            Log("NO assets changes found. SKIP assets update.");
            // With nothing to fetch, EndDownload still saves the new server table as the local
            // record.
            EndDownload();
        }
    }

    /// <summary>
    /// One table entry: version selects the URL folder, size and gZipSize feed progress reporting,
    /// and a crc of 0 means no checksum, so the written file is checked byte by byte instead.
    /// </summary>
    private struct AssetInfo
    {
        public int version;
        public int size;
        public int gZipSize;
        public long crc;
    }
    
    // LUT parse from json
    private static Dictionary<string, AssetInfo> ParseAssetsLUT(JSONClass json, bool removeBundles = false)
    {
        // Flattens every prefix section into one map. Each file value is either an object with
        // version, size, gzipSize and crc32, or a bare number taken as the version with the other
        // fields set to 0.
        Dictionary<string, AssetInfo> result = new Dictionary<string, AssetInfo>();
        
        Dictionary<string, JSONNode> tmp = json.m_Dict;
        foreach (string serverIp in tmp.Keys)
        {
            foreach (string filePath in tmp[serverIp].AsObject.m_Dict.Keys)
            {
                AssetInfo info;
                
                if (tmp[serverIp].AsObject.m_Dict[filePath].AsObject != null)
                {
                    JSONClass value = tmp[serverIp].AsObject.m_Dict[filePath].AsObject;
                    info.version = value["version"].AsInt;
                    info.size = value["size"].AsInt;
                    info.gZipSize = value["gzipSize"].AsInt;
                    info.crc = value["crc32"].AsLong;
                }
                else
                {
                    info.version = tmp[serverIp].AsObject.m_Dict[filePath].AsInt;
                    info.size = 0;
                    info.gZipSize = 0;
                    info.crc = 0L;
                }
                
                // A path listed under two prefixes keeps its first entry and logs the duplicate.
                if (!result.ContainsKey(filePath))
                {
                    result.Add(filePath, info);
                }
                else
                {
                    LogError("Error loading assets lut. " + filePath + " is duplicated");
                }
            }
        }
        
        // Remove not needed bundle manifests?
        if (removeBundles)
        {
            // For each key ending in ".manifest", both the manifest and the key without that
            // suffix are removed; for example, "b/x.manifest" drops "b/x.manifest" and "b/x".
            List<string> manifestKeys = new List<string>();
            foreach (KeyValuePair<string, AssetInfo> kp in result)
            {
                if (kp.Key.EndsWith(".manifest"))
                {
                    string key = kp.Key;
                    manifestKeys.Add(key);
                    manifestKeys.Add(key.Substring(0, key.LastIndexOf(".manifest")));
                }
            }
            
            for (int i = 0; i < manifestKeys.Count; i++)
            {
                result.Remove(manifestKeys[i]);
            }
        }
        
        return result;
    }

    // Lut already updated in local storage
    private static Dictionary<string, AssetInfo> GetLocalAssetsLUT()
    {
        // Assets LUT resource (default)
        TextAsset defaultFiles = Resources.Load("assetsLUT", typeof(TextAsset)) as TextAsset;
        
        // Starts from the built-in "assetsLUT" resource with bundle entries removed, or an empty
        // map when the resource is missing or not a JSON object.
        Dictionary<string, AssetInfo> assetsLUT = null;
        
        if (defaultFiles != null)
        {
            // Parse asset version lut
            JSONClass json = JSON.Parse(defaultFiles.text) as JSONClass;
            if (json != null)
            {
                assetsLUT = ParseAssetsLUT(json, true);
            }
        }
        
        if (assetsLUT == null)
        {
            assetsLUT = new Dictionary<string, AssetInfo>();
        }
        
        // Now check the persistent to see if it's more updated
        string filePath = GetSavedAssetsLUTsFilePath();
        // Merges the table saved by the last successful run. A saved entry newer than the built-in
        // one wins; otherwise the built-in entry wins and any file on disk is deleted, because the
        // build now carries a version at least as new.
        if (File.Exists(filePath))
        {
            try
            {
                StreamReader streamReader = new StreamReader(filePath);
                string json = streamReader.ReadToEnd();
                streamReader.Close();
                
                JSONClass jsonParsed = JSON.Parse(json) as JSONClass;
                if (jsonParsed != null)
                {
                    Dictionary<string, AssetInfo> previouslySavedAssets = ParseAssetsLUT(jsonParsed);
                    
                    // Merge updated entries
                    Dictionary<string, AssetInfo> updatedAssets = new Dictionary<string, AssetInfo>();
                    foreach (KeyValuePair<string, AssetInfo> kp in previouslySavedAssets)
                    {
                        
                        // Check if new assets version is available
                        if (assetsLUT.ContainsKey(kp.Key))
                        {
                            // Example: built-in 5 and saved 7 keep 7, so a server at 7 is not
                            // downloaded again; built-in 5 and saved 4 delete the stored file and
                            // record 5.
                            AssetInfo info = kp.Value;
                            
                            // Check if new assets version is available
                            if (info.version > assetsLUT[kp.Key].version)
                            {
                                updatedAssets.Add(kp.Key, kp.Value);
                            }
                            else
                            {
                                // Asset version is OLD, remove file from storage
                                string path = Application.persistentDataPath + "/" + kp.Key;
                                // Files are deleted only when their path stays inside
                                // persistentDataPath.
                                if (IsInsideDataFolder(path) && File.Exists(path))
                                {
                                    Log("Removing OLD asset from storage: " + kp.Key);
                                    File.Delete(path);
                                }
                                
                                updatedAssets.Add(kp.Key, assetsLUT[kp.Key]);                                
                            }
                            
                        }
                        else
                        {
                            // Entries found only in the saved table are kept as they are.
                            updatedAssets.Add(kp.Key, kp.Value);
                        }
                    }
                    
                    // Add remaining assets that were not overriden by persitent LUT
                    foreach (KeyValuePair<string, AssetInfo> kp in assetsLUT)
                    {
                        // Built-in entries that the saved table does not mention are added
                        // unchanged.
                        if (!updatedAssets.ContainsKey(kp.Key))
                        {
                            updatedAssets.Add(kp.Key, kp.Value);
                        }
                    }
                    
                    return updatedAssets;
                }
            } 
            catch (Exception e)
            {
                // A read or parse failure of the saved file falls back to the built-in table
                // alone.
                Log(e.Message);
                Log("Failed to open " + filePath);
            }
        }
        
        return assetsLUT;
    }
    
    /// <summary>
    /// Because the table is saved only on success, a failed run leaves the local versions
    /// unchanged, and the next run queues the same files again.
    /// </summary>
    private static void EndDownload(bool thereWasAnError = false, EDownloadErrorType type = EDownloadErrorType.NONE)
    {
        InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.ASSETS_LUT, false);
        
        // If everything was OK, persist latest LUT json file
        if (!thereWasAnError)
        {
            Log("Saving 'latestAssetsLUT' file in storage...");
            File.WriteAllText(GetSavedAssetsLUTsFilePath(), downloadedAssetsLUTinJSON);
        }
        
        if (onDataUpdated != null)
        {
            onDataUpdated(thereWasAnError, type);
        }
    }
    
    /// <summary>
    /// Fetches each queued file with up to three attempts, writes it under persistentDataPath, and
    /// verifies it. It keeps going after per-file failures but stops the whole run on a full disk,
    /// then reports the combined result through EndDownload.
    /// </summary>
    private static IEnumerator DownloadAndSave(Dictionary<string, AssetInfo> files, string prefix)
    {
        numToDownload = files.Count;
        maxToDownload = numToDownload;
        
        Debug_TrackFilesToUpdate(files,prefix);
        
        bool error = false;
        EDownloadErrorType errorType = EDownloadErrorType.NONE;
        string errorMsg = null;
        foreach (KeyValuePair<string, AssetInfo> kp in files)
        {
            // Example: prefix "P", version 12 and key "rules/a.json" give "P12/rules/a.json".
            string fileURL = prefix + kp.Value.version + "/" + kp.Key;
            Log("Trying to download: " + fileURL);
            
            int attemps = 3;
            for (; attemps > 0; --attemps)
            {
                // Only the first attempt (attemps == 3) asks for the ".gz" file; retries ask for
                // the plain file, and the Windows editor always uses the plain file.
                bool tryGZip = attemps > 2;
                
                // Do not try loading zip with unity WWW test code
                if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    tryGZip = false;
                }
                
                if (tryGZip)
                {
                    request = new WWW(fileURL + ".gz");
                    currentRequestSize = kp.Value.gZipSize;
                }
                else
                {
                    request = new WWW(fileURL);
                    currentRequestSize = kp.Value.size;
                }

                // Suspends the coroutine until the WWW request finishes.
                yield return request;
                
                if (string.IsNullOrEmpty(request.error))
                {
                    string path = Application.persistentDataPath + "/" + kp.Key;
                    try
                    {
                        if (!IsInsideDataFolder(path))
                        {
                            throw new UnauthorizedAccessException("Asset path outside data folder: " + kp.Key);
                        }
                        string folder = Path.GetDirectoryName(path);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
    
                        
                        if (File.Exists(path))
                        {
                            // Any old copy is deleted before writing, so a failure later on leaves
                            // no stale file at that path.
                            File.Delete(path);
                        }
    
                        byte[] toSave = null;
                        if (tryGZip)
                        {
                            // The gzip response is unpacked before saving; a null result skips
                            // writing and exits the attempt loop without marking an error.
                            toSave = MyUtils.UnZip(request.bytes);
                        }
                        else
                        {
                            toSave = request.bytes;
                        }
                        errorMsg = null;
                        
                        if (toSave != null)
                        {
                            // An empty payload marks the run as failed and exits the attempt loop
                            // at the break below without retrying.
                            if (toSave.Length == 0)
                            {
                                Log("CAUTION file '" + fileURL + "' is Empty");
                                errorMsg = "Empty file";
                                error = true;
                                errorType = EDownloadErrorType.EMPTY_FILE;
                            }
                            else if (toSave.Length <= PlatformUtils.Instance.getFreeDataSpaceAvailable())
                            {
                                // Reached only when the unpacked size fits in the free space
                                // reported by PlatformUtils; otherwise the storage-full branch
                                // below ends the whole run.
                                Log("Saving file... " + fileURL);
                                File.WriteAllBytes(path, toSave);
                                
                                // Verify written bytes are EXACTLY the same as downloaded
                                byte[] toVerify = File.ReadAllBytes(path);
                                
                                bool verifyFailed = toVerify == null && toVerify.Length != toSave.Length;
                                
                                if (!verifyFailed)
                                {
                                    // A nonzero table crc is compared with the CRC32 of the bytes
                                    // read back; otherwise the read-back bytes are compared one by
                                    // one with the bytes written.
                                    if (kp.Value.crc != 0)
                                    {
                                        verifyFailed = kp.Value.crc != MyUtils.CRC32(toVerify);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < toVerify.Length; i++)
                                        {
                                            if (toVerify[i] != toSave[i])
                                            {
                                                verifyFailed = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                
                                // A failed check retries while attempts remain; because attemps is
                                // then below 3, the retry fetches the plain file. On the last
                                // attempt the file is reported as CORRUPT_FILE.
                                if (verifyFailed)
                                {
                                    // We retry one time
                                    if (attemps <= 1)
                                    {
                                        Log("CAUTION: corrupted file: " + path);
                                        errorMsg = "corrupted file: " + path;
                                        error = true;
                                        errorType = EDownloadErrorType.CORRUPT_FILE;
                                    }
                                    else
                                    {
                                        Log("RE-TRYING: " + path);
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                Log("CAUTION: Storage Full!");
                                errorMsg = "Storage Full";
                                error = true;
                                errorType = EDownloadErrorType.DISK_FULL;
                            }
                        }
                        
                        // Every outcome that reaches this point ends the attempts for this file,
                        // including empty and storage-full results.
                        break;
                    }
                    catch (IOException ex)
                    {
                        // IO errors are retried, and only the last attempt marks the run as
                        // failed. A disk-full code marks it at once, the remaining attempts still
                        // run, and the loop over files then stops.
                        errorMsg = ex.Message != null ? ex.Message : "Exception catched";
                        LogError(ex.Message);
                        if (attemps <= 1)
                        {
                            error = true;
                        }
                        
                        if (IsDiskFull(ex))
                        {
                            error = true;
                            errorType = EDownloadErrorType.DISK_FULL;
                        }
                    }
                    catch (Exception e)
                    {
                        // Other exceptions, including the path check above, are retried the same
                        // way and mark an error only on the last attempt.
                        errorMsg = e.Message != null ? e.Message : "Exception catched";
                        LogError(e.Message);
                        if (attemps <= 1)
                        {
                            error = true;
                        }
                    }
                }
                else
                {
                    // A failed request keeps its message for the debug record and marks an error
                    // only on the last attempt.
                    errorMsg = request.error;
                    if (attemps <= 1)
                    {
                        error = true;
                    }
                    LogError("Error downloading File " + prefix + kp.Value.version + "/" + kp.Key +
                           " msg = " + errorMsg);
                }
            }

            // After a break on a retry, attemps is 2 or 1, so this records 1 or 2 earlier
            // failures; a first-try break leaves 3 and records nothing. Running out of attempts
            // leaves 0 and records an error.
            if (attemps < 3 && attemps > 0)
            {
                Debug_TrackSuccesUploadingFile(fileURL, (3 - attemps));
            }
            else if(errorMsg != null && attemps <= 0)
            {
                Debug_TrackErrorUpdatingFile(fileURL, errorMsg, 3);
            }
            
            // Counts down for every file, whatever its outcome, so GetProgess reaches 1 at the end
            // of a full run.
            --numToDownload;
            
            // We errored due full disk capacity... no need to keep iterating
            if (error && errorType == EDownloadErrorType.DISK_FULL)
            {
                break;
            }
        }
        
        // Cleared so GetCurrentDownloadDownloadedSize returns 0 after the run.
        request = null;
        
        EndDownload(error, errorType);
    }
    
    private static bool IsDiskFull(Exception ex)
    {
        Log("IS DISK FULL: " + Marshal.GetHRForException(ex));
        const int HANDLE_DISK_FULL = 0x0027;
        const int DISK_FULL = 0x0070;
        // Compares the low 16 bits of the exception's HRESULT with the two named disk-full codes.
        int last16 = Marshal.GetHRForException(ex) & 0xFFFF;
        return last16 == HANDLE_DISK_FULL || last16 == DISK_FULL;
    }

    //----------------------------------
    
    public static string ObtainAssetURL(string pathAndFilename)
    {
        // Built from the server table of the last OnUpdateData, so it returns null before any
        // update or for an unknown path.
        if (assetsLUT != null && assetsLUT.ContainsKey(pathAndFilename))
        {
            return lastServerPrefix + assetsLUT[pathAndFilename].version + "/" + pathAndFilename;
        }
        
        return null;
    }
    
    // Debug send data to server
    private struct DebugData
    {
        /// <summary>
        /// One queued debug record: an event key and its string fields.
        /// </summary>
        private string key;
        private Dictionary<string, string> data;
        public void Setup(string key, Dictionary<string, string> data)
        {
            this.key = key;
            this.data = data;
        }

        public string Key { get { return key; } }
        public Dictionary<string, string> Data { get { return data; } }
    }
    
    private static void Debug_AddData(string key, Dictionary<string, string> data)
    {
        if (debugDatas == null )
        {
            // The list is created on first use and set back to null by Debug_Report.
            debugDatas = new List<DebugData>();
        }
        
        DebugData d = new DebugData();
        d.Setup(key, data);
        debugDatas.Add(d);
    }
    
    private static void Debug_TrackFilesToUpdate(Dictionary<string, AssetInfo> files, string prefix)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["prefix"] = prefix;
        
        string value;
        string filesStr = string.Empty;
        // Builds a list such as "3/rules/a.json, 5/localization/en.json, ", with a trailing
        // separator.
        foreach (KeyValuePair<string,AssetInfo> kp in files)
        {
            value = kp.Value.version + "/" + kp.Key;
            filesStr += value + ", ";
        }
        
        data["filesToUpdate"] = filesStr;
        
        Debug_AddData("assetsLUT_FILES_TO_UPDATE",data);
    }
    
    private static void Debug_TrackErrorUpdatingFile(string fileURL, string errorMsg, int attempsAmount)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        
        data["fileURL"] = fileURL;
        data["error"] = errorMsg;
        // Appending an empty string turns the count into text.
        data["attemps"] = attempsAmount + (string.Empty);

        
        Debug_AddData("assetsLUT_ERROR_UPDATING_FILE",data);
    }
    private static void Debug_TrackSuccesUploadingFile(string fileURL, int attempsAmount)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        
        data["fileURL"] = fileURL;
        data["attemps"] = attempsAmount + (string.Empty);
        
        Debug_AddData("assetsLUT_RETRIES_UPDATING_FILE",data);
    }
    
    /// <summary>
    /// Sends every queued record through RequestNetwork.DebugAction in the order they were added,
    /// then drops the queue so the records are not sent again.
    /// </summary>
    public static void Debug_Report()
    {
        if (debugDatas != null )
        {
            RequestNetwork rn = InstanceManager.RequestNetwork;
            for (int i = 0, max = debugDatas.Count;
                                        i < max; ++i)
            {
                rn.DebugAction(debugDatas[i].Key, debugDatas[i].Data);
            }
            
            debugDatas = null;
        }
    }
    
    //-------------------------------------------------
    private static bool IsInsideDataFolder(string path)
    {
        try
        {
            // The base ends in a separator, so a sibling such as ".../data2" does not match a base
            // of ".../data". GetFullPath resolves "..", so "rules/../../x" is rejected.
            string baseFull = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            // A path that GetFullPath cannot handle counts as outside the folder.
            return false;
        }
    }

    private static void Log(string msg)
    {
        // One static flag switches off both info and error output of this loader.
        if (log) Debug.Log("[ResourceLoader] " + msg);
    }

    private static void LogError(string msg)
    {
        if (log) Debug.LogError("[ResourceLoader] " + msg);
    }
}
