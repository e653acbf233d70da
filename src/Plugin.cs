/*
 * Swaps BepInEx's logger into the shared static Logger on load and applies every Harmony patch in
 * the assembly, logging instead of throwing if patching fails. It also gives other code a
 * GameObject that survives scene loads for running coroutines, such as the restart sequence.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UndoEverywhere.Patches;
using UnityEngine;

namespace UndoEverywhere;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Starts as a standalone source so logging works before Awake. Awake replaces it with
    /// BepInEx's logger.
    /// </summary>
    internal static new ManualLogSource Logger = new ManualLogSource(MyPluginInfo.PLUGIN_GUID);
    private static CoroutineRunner coroutineRunner;

    public void Awake()
    {
        Logger = base.Logger;
        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!");

        Harmony harmony = new Harmony(MyPluginInfo.PLUGIN_GUID);
        try
        {
            harmony.PatchAll();
        }
        catch (System.Exception ex)
        {
            Logger.LogError($"PatchAll failed -- some patches are NOT applied: {ex}");
        }
    }

    // Runs coroutines on a persistent helper component.
    internal static Coroutine RunCoroutine(System.Collections.IEnumerator routine)
    {
        if (coroutineRunner == null)
        {
            var go = new GameObject("CoroutineRunner");
            Object.DontDestroyOnLoad(go);
            coroutineRunner = go.AddComponent<CoroutineRunner>();
        }
        return coroutineRunner.StartCoroutine(routine);
    }

    private class CoroutineRunner : MonoBehaviour
    {
    }
}
