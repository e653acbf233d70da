/*
 * Takes over the restart action outside battle. It overwrites the active save data with the stored
 * stage-start checkpoint, leaves to the main menu and starts the same run type and share code
 * again. Inside battle the original method runs unchanged. The work spans several frames, so it
 * runs as a coroutine on the plugin's persistent runner.
 */
using System.Collections;
using UnityEngine;
using HarmonyLib;

namespace UndoEverywhere.Patches;

[HarmonyPatch(typeof(SaveManager), nameof(SaveManager.RestartBattle))]
internal static class SaveManager_RestartStage_Patch
{
    // Outside battle, restart the ring: overwrite the active save data with the
    // stage-start checkpoint, then leave to the main menu and start the run again.
    private static bool Prefix(SaveManager __instance)
    {
        if (__instance.IsInBattle())
        {
            return true;
        }

        if (!StageStartMarker.TryGetCheckpointJson(__instance, out string checkpointJson))
        {
            Plugin.Logger.LogWarning("[SaveManager_RestartStage_Patch] no stage-start checkpoint set, aborting restart");
            // Returning false still skips the original restart, so without a checkpoint only the
            // warning happens.
            return false;
        }

        try
        {
            Plugin.RunCoroutine(RestartStageCoroutine(__instance, checkpointJson));
        }
        catch (System.Exception ex)
        {
            Plugin.Logger.LogError($"[SaveManager_RestartStage_Patch] exception starting coroutine: {ex}");
        }

        return false;
    }

    private static IEnumerator RestartStageCoroutine(SaveManager saveManager, string checkpointJson)
    {
        try
        {
            // Overwrites the fields of the existing save object in place, so SaveManager keeps the
            // same instance with the restored state.
            JsonUtility.FromJsonOverwrite(checkpointJson, StageStartMarker.GetActiveSaveData(saveManager));
        }
        catch (System.Exception ex)
        {
            Plugin.Logger.LogError($"[SaveManager_RestartStage_Patch] exception restoring checkpoint: {ex}");
            yield break;
        }

        AllGameManagers allGameManagers = AllGameManagers.Instance;
        GameStateManager gameStateManager = allGameManagers.GetGameStateManager();
        ScreenManager screenManager = allGameManagers.GetScreenManager();

        // Read before leaving the game so the new start uses the same run type and share code as
        // the restored save.
        RunType runType = saveManager.GetRunType();
        string sharecode = saveManager.GetShareCode();

        gameStateManager.LeaveGame();
        screenManager.ReturnToMainMenu();

        yield return new WaitUntil(() => screenManager.GetScreenActive(ScreenName.Menu));
        yield return null;
        yield return null;
        yield return null;

        bool runLoaded = false;
        gameStateManager.StartGame(runType, sharecode, delegate { runLoaded = true; });

        yield return new WaitUntil(() => runLoaded);
    }
}
