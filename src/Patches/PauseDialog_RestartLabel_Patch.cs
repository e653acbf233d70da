/*
 * After the pause dialog refreshes its restart button, relabels it "Restart Ring" when outside
 * battle with a restartable checkpoint. When that stops holding, it re-localizes the label back.
 * It publishes the armed flag and the dialog's confirmation key for the confirmation-text patch.
 */
using HarmonyLib;
using I2.Loc;
using UnityEngine;

namespace UndoEverywhere.Patches;

[HarmonyPatch(typeof(PauseDialog), nameof(PauseDialog.RefreshRestartBattleButton))]
internal static class PauseDialog_RestartLabel_Patch
{
    internal static bool RingRestartArmed { get; private set; }
    internal static string VanillaConfirmKey { get; private set; }

    private static void Postfix(SaveManager ___saveManager, TMPro.TMP_Text ___restartBattleNormalLabel,
        string ___confirmRestartBattleKey)
    {
        bool ringRestart = ___saveManager != null && !___saveManager.IsInBattle()
                                                  && StageStartMarker.CanRestartStage(___saveManager);
        if (ringRestart)
        {
            ___restartBattleNormalLabel.text = "Restart Ring";
        }
        else if (RingRestartArmed)
        {
            // Switching back to "Restart Battle": re-localize the label to restore its text.
            ___restartBattleNormalLabel.GetComponent<Localize>()?.OnLocalize(true);
        }
        // Stored after the label change so the next refresh re-localizes only when this one had
        // set the ring label.
        RingRestartArmed = ringRestart;
        VanillaConfirmKey = ___confirmRestartBattleKey;
    }
}
