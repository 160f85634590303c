namespace CrimsonUtility;

// What BepInEx.PluginInfoProps generates at build time.
public static class PluginInfo
{
    public const string PLUGIN_GUID = "CrimsonUtility";
    public const string PLUGIN_NAME = "CrimsonUtility";
    public const string PLUGIN_VERSION = "1.0.0";
}
