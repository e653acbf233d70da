/*
 * Each test constructor assigns AllGameManagers.Instance, so the PauseDialog, MapScreen and
 * GameScreen objects a test creates read that test's managers. The helpers do four jobs: win a
 * battle, read the checkpoint file next to the save, open a pause dialog with its button
 * refreshed, and step a fixed number of frames. The tests check when the plug-in writes, keeps,
 * ignores and deletes the checkpoint. They also check how the restart button and the confirmation
 * text change, and what a confirmed restart brings back.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace UndoEverywhere.Tests;

// Drives the plug-in as its host does: loaded once through Plugin.Awake (Harmony patches are
// process-wide), then each test plays a fresh run, on the map with 100 gold, in its own folder.
public class PluginTests
{
    private readonly AllGameManagers managers;
    private readonly SaveManager saveManager;
    private readonly ScreenManager screenManager;
    private readonly string checkpointPath;

    /// <summary>
    /// The static constructor runs once, before the first test. Terms are set before Awake and
    /// before any PauseDialog reads them.
    /// </summary>
    static PluginTests()
    {
        LocalizationExtensions.Terms["PauseDialog/RestartBattle"] = "Restart Battle";
        LocalizationExtensions.Terms["PauseDialog/ConfirmRestartBattle"] = "Restart the current battle?";
        new GameObject("UndoEverywhere").AddComponent<Plugin>().Awake();
    }

    public PluginTests()
    {
        // Each test gets its own directory, so a checkpoint written by one test is never seen by
        // another.
        string savePath = Path.Combine(Directory.CreateTempSubdirectory("UndoEverywhere-").FullName, "run.save");
        checkpointPath = savePath + ".stagestart";
        managers = new AllGameManagers(savePath);
        saveManager = managers.GetSaveManager();
        screenManager = managers.GetScreenManager();
        // Passing null is allowed, because StartGame calls onLoaded with ?.Invoke.
        managers.GetGameStateManager().StartGame(RunType.Custom, "SHARE-1", null);
    }

    /// <summary>
    /// Starting from MAP at distance 0, this leaves the run on MAP at distance 1.
    /// </summary>
    private void WinBattle()
    {
        saveManager.SetGameSequence(SaveData.GameSequence.BATTLE_OVER);
        new GameScreen().ShowScreenAfterBattle();
    }

    /// <summary>
    /// This throws if the file is missing or unreadable, which fails any test that expects a
    /// checkpoint.
    /// </summary>
    private SaveData Checkpoint() => JsonUtility.FromJson<SaveData>(File.ReadAllText(checkpointPath));

    private PauseDialog OpenPauseDialog()
    {
        PauseDialog pauseDialog = new PauseDialog();
        // The label test expects the label to change on a refresh, so the helper refreshes right
        // away.
        pauseDialog.RefreshRestartBattleButton();
        return pauseDialog;
    }

    private static void RunFrames()
    {
        // Exactly ten frames run, whether or not the coroutines have finished.
        for (int frame = 0; frame < 10; frame++)
        {
            MonoBehaviour.RunFrame();
        }
    }

    [Fact]
    public void ScreenAfterBattleCapturesTheRun()
    {
        WinBattle();
        // Matching ids show that the checkpoint belongs to the current run.
        Assert.Equal(saveManager.ActiveSaveData.GetID(), Checkpoint().GetID());
    }

    [Fact]
    public void MapBackfillsAMissingCheckpointAndKeepsAnExistingOne()
    {
        new MapScreen().HandleCurrentGameSequence();
        saveManager.SpendGold(30);
        new MapScreen().HandleCurrentGameSequence();
        // The first map visit records 100 gold. The second visit, after spending down to 70, must
        // leave the file as it was.
        Assert.Equal(100, Checkpoint().gold);
    }

    [Fact]
    public void EndGameDeletesTheCheckpoint()
    {
        WinBattle();
        managers.GetGameStateManager().EndGame(GameStateManager.EndGameReason.Defeat);
        Assert.False(File.Exists(checkpointPath));
    }

    [Fact]
    public void RestartButtonIsShownOnTheMapWithACheckpoint()
    {
        WinBattle();
        // The game's own check holds only in COMBAT, but here the button is expected on MAP once a
        // checkpoint exists.
        Assert.True(new PauseDialog().ShouldShowRestartBattleButton());
    }

    [Fact]
    public void LabelReadsRestartRingThenGetsItsLocalizedTextBack()
    {
        WinBattle();
        PauseDialog pauseDialog = OpenPauseDialog();
        // Out of battle the label reads "Restart Ring". Back in COMBAT, a refresh brings back the
        // translated term.
        Assert.Equal("Restart Ring", pauseDialog.RestartButtonLabel);
        saveManager.SetGameSequence(SaveData.GameSequence.COMBAT);
        pauseDialog.RefreshRestartBattleButton();
        Assert.Equal("Restart Battle", pauseDialog.RestartButtonLabel);
    }

    [Fact]
    public void RestartConfirmationAsksAboutTheRing()
    {
        WinBattle();
        OpenPauseDialog().OnRestartBattleClicked();
        // This text differs from the translation of "PauseDialog/ConfirmRestartBattle", so the
        // ring wording has replaced it.
        Assert.Equal("Are you sure you want to restart the current ring?", screenManager.DialogContent);
    }

    [Fact]
    public void ConfirmedRestartStartsTheRunAgainFromTheCheckpoint()
    {
        WinBattle();
        // Gold drops from 100 to 70 after the checkpoint. The restart must bring back 100 and keep
        // the run type and share code.
        saveManager.SpendGold(30);
        OpenPauseDialog().OnRestartBattleClicked();
        screenManager.ConfirmDialog();
        RunFrames();
        Assert.Equal(100, saveManager.GetGold());
        Assert.Equal((RunType.Custom, "SHARE-1"), (saveManager.GetRunType(), saveManager.GetShareCode()));
        Assert.True(screenManager.GetScreenActive(ScreenName.Map));
    }

    [Theory]
    [InlineData("{\"id\":\"another run\",\"gold\":5}")]
    [InlineData("not json")]
    public void CheckpointOfAnotherRunOrUnreadableIsIgnored(string checkpoint)
    {
        // The first checkpoint has an id that no run here can have, since ids are new GUIDs. The
        // second does not parse at all.
        File.WriteAllText(checkpointPath, checkpoint);
        Assert.False(new PauseDialog().ShouldShowRestartBattleButton());
        saveManager.RestartBattle();
        RunFrames();
        Assert.Equal(100, saveManager.GetGold());
        // The game's RestartBattle alone would set COMBAT, so staying on MAP with 100 gold shows
        // the restart was skipped.
        Assert.Equal(SaveData.GameSequence.MAP, saveManager.GetGameSequence());
    }

    [Fact]
    public void NoRestartRightAfterBattleAndNoCaptureAtRunEnd()
    {
        WinBattle();
        // Setting BATTLE_OVER again means the run is just past a battle, where the button must
        // stay hidden.
        saveManager.SetGameSequence(SaveData.GameSequence.BATTLE_OVER);
        Assert.False(new PauseDialog().ShouldShowRestartBattleButton());
        File.Delete(checkpointPath);
        saveManager.SetGameSequence(SaveData.GameSequence.GAME_END);
        // With GAME_END, ShowScreenAfterBattle leaves the sequence alone, and no checkpoint may be
        // written.
        new GameScreen().ShowScreenAfterBattle();
        Assert.False(File.Exists(checkpointPath));
    }

    [Fact]
    public void OtherConfirmationDialogsKeepTheirText()
    {
        WinBattle();
        OpenPauseDialog();
        // A dialog opened some other way keeps its own text. A null action is allowed, because
        // ConfirmDialog uses ?.Invoke.
        screenManager.ShowConfirmationDialog("Abandon the run?", null);
        Assert.Equal("Abandon the run?", screenManager.DialogContent);
    }

    [Fact]
    public void RestartInBattleLeavesTheRunAsItIs()
    {
        WinBattle();
        saveManager.SpendGold(30);
        saveManager.SetGameSequence(SaveData.GameSequence.COMBAT);
        saveManager.RestartBattle();
        RunFrames();
        // In COMBAT the game's own restart runs, so the 70 gold stays and the checkpoint's 100 is
        // not brought back.
        Assert.Equal(70, saveManager.GetGold());
    }
}
