using HarmonyLib;

namespace UndoEverywhere.Patches;

[HarmonyPatch(typeof(PauseDialog), nameof(PauseDialog.ShouldShowRestartBattleButton))]
internal static class PauseDialog_RestartOutsideBattle_Patch
{
    // Also show the restart button when the current stage can be restarted.
    private static void Postfix(SaveManager ___saveManager, ref bool __result)
    {
        // Only widens the vanilla answer; a button already shown in battle is left alone.
        if (!__result && ___saveManager != null)
        {
            __result = StageStartMarker.CanRestartStage(___saveManager);
        }
    }
}
