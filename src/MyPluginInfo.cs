/*
 * Holds the identifier, name and version that Plugin registers with BepInEx and Harmony.
 */
namespace UndoEverywhere;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "ValviVio.UndoEverywhere";
    public const string PLUGIN_NAME = "UndoEverywhere";
    public const string PLUGIN_VERSION = "0.3.0";
}
