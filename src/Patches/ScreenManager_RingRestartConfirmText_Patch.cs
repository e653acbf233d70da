/*
 * While ring restart is armed, swaps the confirmation text only when it equals the localized
 * battle-restart confirmation, so other dialogs keep their text.
 */
using HarmonyLib;

namespace UndoEverywhere.Patches;

[HarmonyPatch(typeof(ScreenManager), nameof(ScreenManager.ShowConfirmationDialog))]
internal static class ScreenManager_RingRestartConfirmText_Patch
{
    private static void Prefix(ref string content)
    {
        if (!PauseDialog_RestartLabel_Patch.RingRestartArmed)
        {
            return;
        }

        string vanillaKey = PauseDialog_RestartLabel_Patch.VanillaConfirmKey;
        if (!string.IsNullOrEmpty(vanillaKey) && content == vanillaKey.Localize())
        {
            content = "Are you sure you want to restart the current ring?";
        }
    }
}
