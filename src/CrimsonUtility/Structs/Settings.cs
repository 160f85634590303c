/*
 * Declares the mod's two BepInEx settings: ToggleMod, which gates all loading, and CraftBlocker,
 * which enables recipe blocking. Each entry is bound in the plugin's own Config, and its value is
 * then overridden from PLUGIN_NAME.cfg in the BepInEx config folder when that file has a matching
 * section and key.
 */
using BepInEx.Configuration;

using System.IO;
using BepInEx;

namespace CrimsonUtility.Structs;

public readonly struct Settings
{
    public static ConfigEntry<bool> ToggleMod { get; private set; }

    // Systems
    public static ConfigEntry<bool> CraftBlocker { get; private set; }

    public static bool InitConfig()
    {
        ToggleMod = InitConfigEntry("General", "ToggleMod", false, "Enable or disable the mod.");
        CraftBlocker = InitConfigEntry("Systems", "CraftBlocker", false, "Blocks crafting of items that are listed in the craft_block.txt file");

        // Plugin.Load treats a false result as "do not load".
        return ToggleMod.Value;
    }
    
    public static ConfigEntry<T> InitConfigEntry<T>(string section, string key, T defaultValue, string description)
    {
        var entry = Plugin.Instance.Config.Bind(section, key, defaultValue, description);

        var configFile = Path.Combine(Paths.ConfigPath, $"{PluginInfo.PLUGIN_NAME}.cfg");

        if (File.Exists(configFile)) 
        {
            // A separate ConfigFile is opened on the named file so an existing value there
            // replaces the bound entry's value; if the entry is absent, the bound default stays.
            ConfigFile settingsFile = new ConfigFile(configFile, true);

            if (settingsFile.TryGetEntry(section, key, out ConfigEntry<T> setting)) 
            {
                entry.Value = setting.Value;
            }
        }

        return entry;
    }
}
