/*
 * Stores, validates, reads and deletes the checkpoint that the restart patches use. A capture
 * serializes the whole active save data, reached through a property looked up by name. A read
 * accepts the file only when its id equals the active save's GetID(). The parsed id is cached by
 * path, write time and length, and each write or delete here clears that cache. CanRestartStage
 * combines that id check with the current game sequence.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace UndoEverywhere.Patches;

// Keeps a whole-run snapshot of the save taken at the start of the current stage,
// stored as a .stagestart file next to the active run's save file.
// A checkpoint is only valid while its run id matches the active run's id.
internal static class StageStartMarker
{
    /// <summary>
    /// Looked up once, when the class initializes, and reused for every read of the active save
    /// data.
    /// </summary>
    private static readonly PropertyInfo ActiveSaveDataProperty =
        AccessTools.Property(typeof(SaveManager), "ActiveSaveData");

    // Only the run id is read back from the checkpoint file.
    [Serializable]
    private class CheckpointHeader
    {
        /// <summary>
        /// Defaults to empty, so a file without an id never matches, because CurrentRunCheckpoint
        /// rejects empty run ids.
        /// </summary>
        public string id = string.Empty;
    }

    private static string CheckpointPath(SaveManager saveManager)
    {
        string activeSavePath = saveManager.ActiveSavePath;
        // For example, a save at run.json gives run.json.stagestart. Without an active save path
        // there is no checkpoint location.
        return string.IsNullOrEmpty(activeSavePath) ? null : activeSavePath + ".stagestart";
    }

    internal static SaveData GetActiveSaveData(SaveManager saveManager)
    {
        return (SaveData)ActiveSaveDataProperty.GetValue(saveManager);
    }

    private static bool HasRealRun(SaveManager saveManager)
    {
        return saveManager.HasRun(unchecked((RunType)(-1)), "", true) && saveManager.GetCurrentDistance() >= 0;
    }

    internal static void CaptureCurrent(SaveManager saveManager, string reason)
    {
        string checkpointPath = CheckpointPath(saveManager);
        if (checkpointPath == null || !HasRealRun(saveManager))
        {
            Plugin.Logger.LogDebug($"[StageStartMarker] skipped capture ({reason}): no set-up run yet");
            return;
        }

        try
        {
            File.WriteAllText(checkpointPath, JsonUtility.ToJson(GetActiveSaveData(saveManager)));
            // The file has just changed, so the cached id must not survive even if the new mtime
            // and length happen to equal the old ones.
            InvalidateRunIdCache();
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"[StageStartMarker] failed to capture checkpoint ({reason}) to '{checkpointPath}': {ex}");
        }
    }

    private static string cachedPath;
    private static DateTime cachedStamp;
    private static long cachedLength;
    private static string cachedRunId;

    private static string CheckpointRunId(string path)
    {
        FileInfo info = new FileInfo(path);
        if (!info.Exists)
        {
            return null;
        }

        // Unchanged file (same path, mtime and length) => the last parse is still valid.
        if (path == cachedPath && info.LastWriteTimeUtc == cachedStamp && info.Length == cachedLength)
        {
            return cachedRunId;
        }

        try
        {
            // A null parse result stores a null id, which never matches an active run.
            cachedRunId = JsonUtility.FromJson<CheckpointHeader>(File.ReadAllText(path))?.id;
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"[StageStartMarker] failed to read checkpoint run id from '{path}': {ex}");
            cachedRunId = null;
        }

        // Recorded even after a failed parse, so a broken file is not reread until its time or
        // length changes.
        cachedPath = path;
        cachedStamp = info.LastWriteTimeUtc;
        cachedLength = info.Length;
        return cachedRunId;
    }

    private static void InvalidateRunIdCache()
    {
        cachedPath = null;
        cachedRunId = null;
    }

    private static string CurrentRunCheckpoint(SaveManager saveManager)
    {
        string checkpointPath = CheckpointPath(saveManager);
        string runId = GetActiveSaveData(saveManager)?.GetID();
        // Returns the path only when the stored id equals the active run's id. A file left by
        // another run yields null.
        return checkpointPath != null && !string.IsNullOrEmpty(runId)
               && CheckpointRunId(checkpointPath) == runId ? checkpointPath : null;
    }

    internal static bool HasCheckpoint(SaveManager saveManager)
    {
        return CurrentRunCheckpoint(saveManager) != null;
    }

    internal static bool TryGetCheckpointJson(SaveManager saveManager, out string json)
    {
        string checkpointPath = CurrentRunCheckpoint(saveManager);
        // json is empty whenever the method returns false.
        json = checkpointPath == null ? string.Empty : File.ReadAllText(checkpointPath);
        return checkpointPath != null;
    }

    internal static void DeleteCheckpoint(SaveManager saveManager, string reason)
    {
        string checkpointPath = CheckpointPath(saveManager);
        // A missing path or file is a no-op and leaves the cache as it is.
        if (checkpointPath == null || !File.Exists(checkpointPath))
        {
            return;
        }

        try
        {
            File.Delete(checkpointPath);
            InvalidateRunIdCache();
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogError($"[StageStartMarker] failed to delete checkpoint ({reason}) at '{checkpointPath}': {ex}");
        }
    }

    internal static bool CanRestartStage(SaveManager saveManager)
    {
        return HasCheckpoint(saveManager) && IsRestartableState(saveManager.GetGameSequence());
    }

    private static bool IsRestartableState(SaveData.GameSequence sequence)
    {
        // No-sequence, combat, game-end and battle-over states refuse ring restart. Every other
        // sequence allows it.
        switch (sequence)
        {
            case SaveData.GameSequence.NONE:
            case SaveData.GameSequence.COMBAT:
            case SaveData.GameSequence.GAME_END:
            case SaveData.GameSequence.BATTLE_OVER:
                return false;
            default:
                return true;
        }
    }
}
