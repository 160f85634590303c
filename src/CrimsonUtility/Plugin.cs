/*
 * Entry point that BepInEx loads. It reads settings first and stops there if the ToggleMod setting
 * is off, so no patches, commands or later setup happen. Otherwise it applies every Harmony patch
 * in the assembly and registers chat commands. It also defers the game-dependent setup to Loaded,
 * which runs once VAMP raises OnCoreLoaded. The static properties expose the single instance's
 * logger, Harmony handle, config folder and services to the rest of the mod.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using System.Reflection;
using VampireCommandFramework;
using VAMP;
using CrimsonUtility.Services;
using CrimsonUtility.Structs;

namespace CrimsonUtility;


[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
[BepInDependency("VAMP", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("gg.deca.VampireCommandFramework", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BasePlugin
{
    private Harmony _harmony;

    internal static Plugin Instance { get; private set; }

    public override void Load()
    {
        Instance = this;
        Settings = new Settings();
     
        // InitConfig returns the ToggleMod value, so a disabled mod returns here with _harmony
        // still null.
        if (!Settings.InitConfig())
        {
            return;
        }

        _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly());

        CommandRegistry.RegisterAll();

        VAMP.Events.OnCoreLoaded += Loaded;
    }

    public static Settings Settings { get; private set; }

    public static Harmony Harmony => Instance._harmony;

    public static ManualLogSource LogInstance => Instance.Log;

    /// <summary>
    /// Per-mod folder under the BepInEx config path; the activity and craft-block files live here.
    /// </summary>
    public static string ConfigFiles => Path.Combine(Paths.ConfigPath, PluginInfo.PLUGIN_NAME);

    public static GolemService GolemService { get; private set; }

    public static Database Database { get; internal set; }

    /// <summary>
    /// Runs from VAMP's OnCoreLoaded event, after the game world is available; constructing
    /// Database loads the craft block list into its static fields.
    /// </summary>
    public void Loaded() {
        GolemService = new GolemService();
        Database = new Database();

        ActivityTracking.InitializeData();
        ActivityTracking.StartLoop();

        Log.LogInfo($"Plugin {PluginInfo.PLUGIN_NAME} version {PluginInfo.PLUGIN_VERSION} is loaded!");
    }

    public override bool Unload()
    {
        // The null check covers the early return in Load, where no patches were applied.
        _harmony?.UnpatchSelf();
        return true;
    }
}
