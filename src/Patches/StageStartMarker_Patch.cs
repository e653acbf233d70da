using HarmonyLib;

namespace UndoEverywhere.Patches;

[HarmonyPatch(typeof(MapScreen), nameof(MapScreen.HandleCurrentGameSequence))]
internal static class MapScreen_StageStartBackfill_Patch
{
    // Capture a checkpoint on the map screen while the run is alive and has none yet.
    private static void Postfix(SaveManager ___saveManager)
    {
        // Fills in a checkpoint for a run that has none yet; an existing one is never overwritten
        // here.
        if (___saveManager != null && ___saveManager.IsAlive() && !StageStartMarker.HasCheckpoint(___saveManager))
        {
            StageStartMarker.CaptureCurrent(___saveManager, "MapScreen.HandleCurrentGameSequence");
        }
    }
}

[HarmonyPatch(typeof(GameStateManager), nameof(GameStateManager.EndGame))]
internal static class GameStateManager_ClearCheckpointOnRunEnd_Patch
{
    // Delete the checkpoint once the run has ended, so a finished run cannot be restored.
    private static void Postfix(GameStateManager.EndGameReason endGameReason)
    {
        SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
        // Only deletes when the sequence is GAME_END, so an EndGame call that leaves the run in
        // another state keeps its checkpoint.
        if (saveManager != null && saveManager.GetGameSequence() == SaveData.GameSequence.GAME_END)
        {
            StageStartMarker.DeleteCheckpoint(saveManager, $"run ended ({endGameReason})");
        }
    }
}

[HarmonyPatch(typeof(GameScreen), nameof(GameScreen.ShowScreenAfterBattle))]
internal static class GameScreen_StageStartMarker_Patch
{
    // Capture a checkpoint after a battle unless the run has ended.
    private static void Postfix(SaveManager ___saveManager)
    {
        // Skipping GAME_END stops a fresh capture from recreating the file the run-end patch
        // deletes.
        if (___saveManager.GetGameSequence() != SaveData.GameSequence.GAME_END)
        {
            StageStartMarker.CaptureCurrent(___saveManager, "ShowScreenAfterBattle");
        }
    }
}
