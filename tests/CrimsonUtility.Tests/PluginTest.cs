using BepInEx;
using CrimsonUtility;
using CrimsonUtility.Services;
using VAMP;

// The plug-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrimsonUtility.Tests;

/// <summary>
/// Starts each test in an empty BepInEx folder with the console captured, and unloads the plug-ins it
/// started.
/// </summary>
public abstract class PluginTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly List<Plugin> _plugins = new();
    protected readonly StringWriter Output = new();

    protected PluginTest()
    {
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        ActivityTracking.ActivityByWeek = null;
        Console.SetOut(Output);
    }

    protected static string ConfigFile => Path.Combine(Paths.ConfigPath, "CrimsonUtility.cfg");

    protected static void WriteConfig(bool toggleMod, bool craftBlocker)
    {
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(ConfigFile, $"[General]\nToggleMod = {toggleMod}\n\n[Systems]\nCraftBlocker = {craftBlocker}\n");
    }

    /// <summary>BepInEx's part (create and load the plug-in), then VAMP's (build the world, raise OnCoreLoaded).</summary>
    protected Plugin Start()
    {
        var plugin = new Plugin();
        _plugins.Add(plugin);
        plugin.Load();
        Core.Initialize();
        return plugin;
    }

    public void Dispose()
    {
        foreach (var plugin in _plugins)
        {
            Events.OnCoreLoaded -= plugin.Loaded;
            plugin.Unload();
        }
        Console.SetOut(_console);
    }
}
