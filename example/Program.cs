// Does the host's part for the plug-in: the game's managers, the loader's load, and one run
// played through the stand-ins in stubs/, printing what the game shows at each step.
using System;
using System.IO;
using UndoEverywhere;
using UnityEngine;

// A fresh temporary folder keeps any earlier run.save out of reach, so StartGame below creates a
// new run instead of continuing a saved one.
string saveFolder = Directory.CreateTempSubdirectory("UndoEverywhere-").FullName;
string savePath = Path.Combine(saveFolder, "run.save");
// The example only checks whether this checkpoint file exists; it never reads it.
string checkpointPath = savePath + ".stagestart";
AllGameManagers managers = new AllGameManagers(savePath);
// Terms are filled before any PauseDialog exists, because the dialog's constructor localizes its
// label once. A missing term would show as its key.
LocalizationExtensions.Terms["PauseDialog/RestartBattle"] = "Restart Battle";
LocalizationExtensions.Terms["PauseDialog/ConfirmRestartBattle"] = "Restart the current battle?";
SaveManager saveManager = managers.GetSaveManager();
ScreenManager screenManager = managers.GetScreenManager();

// Loaded as the loader loads a plug-in.
new GameObject("UndoEverywhere").AddComponent<Plugin>().Awake();

// No save file exists yet, so StartGame creates a Custom run with share code "SHARE-1", on the
// map, with 100 gold and distance 0.
managers.GetGameStateManager().StartGame(RunType.Custom, "SHARE-1", () => Console.WriteLine("Run started"));
new MapScreen().HandleCurrentGameSequence();
Console.WriteLine($"Map: checkpoint file exists: {File.Exists(checkpointPath)}");

saveManager.SetGameSequence(SaveData.GameSequence.COMBAT);
saveManager.SetGameSequence(SaveData.GameSequence.BATTLE_OVER);
// From BATTLE_OVER, ShowScreenAfterBattle moves the run back to MAP and raises the distance from 0
// to 1.
new GameScreen().ShowScreenAfterBattle();
Console.WriteLine($"After the battle: distance {saveManager.GetCurrentDistance()}, gold {saveManager.GetGold()}");

// Gold goes from 100 to 70.
saveManager.SpendGold(30);
new MapScreen().HandleCurrentGameSequence();
Console.WriteLine($"Spent gold, back on the map: gold {saveManager.GetGold()}");

PauseDialog pauseDialog = new PauseDialog();
// RestartButtonShown changes only when RefreshRestartBattleButton is called, not when the dialog
// is constructed.
pauseDialog.RefreshRestartBattleButton();
Console.WriteLine($"Pause dialog: restart button shown: {pauseDialog.RestartButtonShown}, label '{pauseDialog.RestartButtonLabel}'");

pauseDialog.OnRestartBattleClicked();
Console.WriteLine($"Restart clicked, dialog: '{screenManager.DialogContent}'");

// ConfirmDialog clears the dialog before it invokes the stored action, so that action can open a
// new dialog of its own.
screenManager.ConfirmDialog();
int frames = 0;
// Coroutines move only inside RunFrame. The body runs at least once, and the loop stops after the
// first frame that leaves the map screen active, or after 100 frames.
do
{
    MonoBehaviour.RunFrame();
    frames++;
}
while (!screenManager.GetScreenActive(ScreenName.Map) && frames < 100);
Console.WriteLine($"Confirmed; run back after {frames} frames: {saveManager.GetRunType()} {saveManager.GetShareCode()}, distance {saveManager.GetCurrentDistance()}, gold {saveManager.GetGold()}");

managers.GetGameStateManager().EndGame(GameStateManager.EndGameReason.Defeat);
Console.WriteLine($"Run ended: checkpoint file exists: {File.Exists(checkpointPath)}");
// The button is refreshed again so the output shows the state after the run has ended.
pauseDialog.RefreshRestartBattleButton();
Console.WriteLine($"Pause dialog: restart button shown: {pauseDialog.RestartButtonShown}, label '{pauseDialog.RestartButtonLabel}'");
