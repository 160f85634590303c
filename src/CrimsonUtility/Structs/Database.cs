/*
 * Holds the recipe GUIDs whose crafting is blocked, read from craft_block.txt in the mod's config
 * folder. The data sits in static fields, and every construction replaces BlockedCrafts with an
 * empty list before reloading it. While the CraftBlocker setting is off the list stays empty.
 */
using Stunlock.Core;

namespace CrimsonUtility.Structs;

public class Database
{
    public static string CraftBlockFile = Path.Combine(Plugin.ConfigFiles, "craft_block.txt");
    public static List<PrefabGUID> BlockedCrafts;
    public static List<int> ProtectedPlots;

    public Database() 
    {
        BlockedCrafts = new List<PrefabGUID>();
        LoadBlockedCrafts();
    }

    public static void LoadBlockedCrafts()
    {
        if (!Settings.CraftBlocker.Value)
        {
            return;
        }

        if (File.Exists(CraftBlockFile))
        {
            try
            {
                var lines = File.ReadAllLines(CraftBlockFile);
                foreach (var line in lines)
                {
                    // Lines starting with # are skipped, and so is any line that is not a plain
                    // integer; each accepted number becomes a recipe PrefabGUID.
                    if (!line.StartsWith("#") && int.TryParse(line, out int guid))
                    {
                        BlockedCrafts.Add(new PrefabGUID(guid));
                    }
                }
                Plugin.LogInstance.LogInfo($"Loaded {BlockedCrafts.Count} blocked crafts.");
            }
            catch (Exception ex)
            {
                Plugin.LogInstance.LogError($"Failed to load blocked crafts: {ex.Message}");
                return;
            }
        }
        else
        {
            // A missing file is created empty, along with its folder, so it can be filled in
            // later; nothing is blocked until then.
            Directory.CreateDirectory(Path.GetDirectoryName(CraftBlockFile));
            File.Create(CraftBlockFile).Close();
        }
    }
}
