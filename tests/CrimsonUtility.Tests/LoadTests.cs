/*
 * Checks that a first start with no config file writes both settings as false, leaves
 * Plugin.Harmony null and prints no load message, that a later start with ToggleMod enabled loads,
 * and that InitConfigEntry returns the file's current value.
 */
using CrimsonUtility.Structs;

namespace CrimsonUtility.Tests;

public class LoadTests : PluginTest
{
    [Fact]
    public void FirstStartWritesDefaultsAndStops_ToggleModLoads()
    {
        Start();

        var written = File.ReadAllText(ConfigFile);
        Assert.Contains("ToggleMod = false", written);
        Assert.Contains("CraftBlocker = false", written);
        Assert.Null(Plugin.Harmony);
        Assert.DoesNotContain("is loaded!", Output.ToString());

        WriteConfig(toggleMod: true, craftBlocker: false);
        Start();

        Assert.NotNull(Plugin.Harmony);
        Assert.Contains($"Plugin CrimsonUtility version {PluginInfo.PLUGIN_VERSION} is loaded!", Output.ToString());
    }

    [Fact]
    public void InitConfigEntryCopiesTheFilesValueIntoAnEntryAlreadyBound()
    {
        WriteConfig(toggleMod: true, craftBlocker: false);
        Start();
        // Rewritten after Start bound CraftBlocker as false, so the asserted true can only come
        // from rereading the file.
        WriteConfig(toggleMod: true, craftBlocker: true);

        Assert.True(Settings.InitConfigEntry("Systems", "CraftBlocker", false, "").Value);
    }
}
