// Stand-in for the card game's own classes (global namespace): what UndoEverywhere patches or
// calls, and the few plain members its host example uses to play a run. Battles, the map's
// events and the screens' visuals are not modelled; a run is its save data.
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using TMPro;
using UnityEngine;

public enum RunType
{
    Standard,
    Custom,
}

public enum ScreenName
{
    Menu,
    Map,
}

[Serializable]
public class SaveData
{
    public enum GameSequence
    {
        NONE,
        MAP,
        COMBAT,
        BATTLE_OVER,
        GAME_END,
    }

    public string id = string.Empty;
    public RunType runType;
    public string shareCode = string.Empty;
    public int distance;
    public GameSequence sequence;
    public int gold;

    public string GetID() => id;
}

public static class LocalizationExtensions
{
    // The game's translation table; the host fills it.
    public static readonly Dictionary<string, string> Terms = new Dictionary<string, string>();

    // An untranslated term shows as itself.
    public static string Localize(this string term)
    {
        return Terms.TryGetValue(term, out string translation) ? translation : term;
    }
}

public class SaveManager
{
    public string ActiveSavePath;

    // Not public in the game either; the plug-in reads it through reflection.
    internal SaveData ActiveSaveData { get; set; }

    public bool HasRun(RunType runType, string sharecode, bool anyRun)
    {
        return ActiveSaveData != null
               && (anyRun || (ActiveSaveData.runType == runType && ActiveSaveData.shareCode == sharecode));
    }

    public int GetCurrentDistance() => ActiveSaveData?.distance ?? -1;
    public bool IsAlive() => ActiveSaveData != null && ActiveSaveData.sequence != SaveData.GameSequence.GAME_END;
    public bool IsInBattle() => GetGameSequence() == SaveData.GameSequence.COMBAT;
    public SaveData.GameSequence GetGameSequence() => ActiveSaveData?.sequence ?? SaveData.GameSequence.NONE;
    public RunType GetRunType() => ActiveSaveData.runType;
    public string GetShareCode() => ActiveSaveData.shareCode;

    // The battle itself is not modelled, so restarting it only puts the run back into combat.
    public void RestartBattle()
    {
        ActiveSaveData.sequence = SaveData.GameSequence.COMBAT;
    }

    // For the host playing a run.
    public void SetGameSequence(SaveData.GameSequence sequence) => ActiveSaveData.sequence = sequence;
    public int GetGold() => ActiveSaveData.gold;
    public void SpendGold(int amount) => ActiveSaveData.gold -= amount;
}

public class ScreenManager
{
    private ScreenName activeScreen = ScreenName.Menu;
    private Action onConfirm;

    // What the open confirmation dialog says; null while none is open.
    public string DialogContent { get; private set; }

    public void ShowConfirmationDialog(string content, Action onConfirm)
    {
        DialogContent = content;
        this.onConfirm = onConfirm;
    }

    public void ConfirmDialog()
    {
        Action confirmed = onConfirm;
        DialogContent = null;
        onConfirm = null;
        confirmed?.Invoke();
    }

    public void ReturnToMainMenu() => activeScreen = ScreenName.Menu;
    public bool GetScreenActive(ScreenName screenName) => activeScreen == screenName;
    internal void ShowScreen(ScreenName screenName) => activeScreen = screenName;
}

public class GameStateManager
{
    public enum EndGameReason
    {
        Victory,
        Defeat,
    }

    private readonly SaveManager saveManager;
    private readonly ScreenManager screenManager;

    internal GameStateManager(SaveManager saveManager, ScreenManager screenManager)
    {
        this.saveManager = saveManager;
        this.screenManager = screenManager;
    }

    // Continues the run saved at ActiveSavePath, or starts a new one when there is none.
    public void StartGame(RunType runType, string sharecode, Action onLoaded)
    {
        string path = saveManager.ActiveSavePath;
        saveManager.ActiveSaveData = File.Exists(path)
            ? JsonUtility.FromJson<SaveData>(File.ReadAllText(path))
            : new SaveData
            {
                id = Guid.NewGuid().ToString(), runType = runType, shareCode = sharecode,
                sequence = SaveData.GameSequence.MAP, gold = 100,
            };
        screenManager.ShowScreen(ScreenName.Map);
        onLoaded?.Invoke();
    }

    public void LeaveGame()
    {
        File.WriteAllText(saveManager.ActiveSavePath, JsonUtility.ToJson(saveManager.ActiveSaveData));
        saveManager.ActiveSaveData = null;
    }

    public void EndGame(EndGameReason endGameReason)
    {
        saveManager.ActiveSaveData.sequence = SaveData.GameSequence.GAME_END;
    }
}

public class AllGameManagers
{
    private readonly SaveManager saveManager;
    private readonly ScreenManager screenManager = new ScreenManager();
    private readonly GameStateManager gameStateManager;

    public AllGameManagers(string activeSavePath)
    {
        saveManager = new SaveManager { ActiveSavePath = activeSavePath };
        gameStateManager = new GameStateManager(saveManager, screenManager);
        Instance = this;
    }

    public static AllGameManagers Instance { get; private set; }

    public SaveManager GetSaveManager() => saveManager;
    public GameStateManager GetGameStateManager() => gameStateManager;
    public ScreenManager GetScreenManager() => screenManager;
}

public class PauseDialog
{
    private readonly SaveManager saveManager = AllGameManagers.Instance.GetSaveManager();
    private readonly string confirmRestartBattleKey = "PauseDialog/ConfirmRestartBattle";
    private readonly TMP_Text restartBattleNormalLabel;

    public PauseDialog()
    {
        GameObject label = new GameObject("RestartBattleNormalLabel");
        restartBattleNormalLabel = label.AddComponent<TMP_Text>();
        Localize localize = label.AddComponent<Localize>();
        localize.Term = "PauseDialog/RestartBattle";
        localize.OnLocalize(true);
    }

    // What the dialog shows, for the host.
    public bool RestartButtonShown { get; private set; }
    public string RestartButtonLabel => restartBattleNormalLabel.text;

    // The game offers a restart only in battle.
    public bool ShouldShowRestartBattleButton() => saveManager.IsInBattle();

    public void RefreshRestartBattleButton()
    {
        RestartButtonShown = ShouldShowRestartBattleButton();
    }

    public void OnRestartBattleClicked()
    {
        AllGameManagers.Instance.GetScreenManager()
            .ShowConfirmationDialog(confirmRestartBattleKey.Localize(), saveManager.RestartBattle);
    }
}

public class MapScreen
{
    private readonly SaveManager saveManager = AllGameManagers.Instance.GetSaveManager();

    // The map's events and shops are not modelled; the plug-in hooks in after this runs.
    public void HandleCurrentGameSequence()
    {
    }
}

public class GameScreen
{
    private readonly SaveManager saveManager = AllGameManagers.Instance.GetSaveManager();

    // A won battle moves the run one stage on, back to the map; a lost one stays at its end.
    public void ShowScreenAfterBattle()
    {
        if (saveManager.GetGameSequence() == SaveData.GameSequence.BATTLE_OVER)
        {
            saveManager.ActiveSaveData.sequence = SaveData.GameSequence.MAP;
            saveManager.ActiveSaveData.distance++;
        }
    }
}
