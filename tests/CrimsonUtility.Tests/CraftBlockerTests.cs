/*
 * Tests the craft blocker through the stub StartCraftingSystem. RequestCraft builds what the game
 * would hold for a start-craft request, and after OnUpdate the tests look for queued
 * StopCraftItemEvent entities. The block list is craft_block.txt under Plugin.ConfigFiles, which
 * is read into Database.BlockedCrafts.
 */
using CrimsonUtility.Structs;
using ProjectM.Network;
using ProjectM.Shared;
using Stunlock.Core;
using Unity.Collections;
using Unity.Entities;
using VAMP;
using VAMP.Utilities;

namespace CrimsonUtility.Tests;

public class CraftBlockerTests : PluginTest
{
    private static string BlockFile => Path.Combine(Plugin.ConfigFiles, "craft_block.txt");

    /// <summary>The game's part of a start-craft request: the recipe's prefab, then the event entity.</summary>
    private static FromCharacter RequestCraft(int recipe, Entity workstation)
    {
        // The recipe prefab carries RecipeData and an output buffer naming the recipe. It is
        // registered under that guid, so a lookup from the event's RecipeId finds it.
        var prefab = Core.EntityManager.CreateEntity(ComponentType.ReadOnly<RecipeData>());
        Core.EntityManager.AddBuffer<RecipeOutputBuffer>(prefab).Add(new RecipeOutputBuffer { Guid = new PrefabGUID(recipe) });
        Core.SystemService.PrefabCollectionSystem._PrefabGuidToEntityMap[new PrefabGUID(recipe)] = prefab;

        var sender = new FromCharacter { User = Core.EntityManager.CreateEntity(), Character = Core.EntityManager.CreateEntity() };
        var craft = Core.EntityManager.CreateEntity(ComponentType.ReadOnly<StartCraftItemEvent>(), ComponentType.ReadOnly<FromCharacter>());
        EntityUtil.Write(craft, new StartCraftItemEvent { RecipeId = new PrefabGUID(recipe), Workstation = workstation });
        EntityUtil.Write(craft, sender);
        return sender;
    }

    private static List<Entity> StopEvents() =>
        Core.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<StopCraftItemEvent>()).ToEntityArray(Allocator.Temp);

    [Fact]
    public void ListedRecipeQueuesOneStopEventWithTheSameWorkstationRecipeAndSender()
    {
        WriteConfig(toggleMod: true, craftBlocker: true);
        Directory.CreateDirectory(Plugin.ConfigFiles);
        File.WriteAllText(BlockFile, "123\n");
        Start();
        var workstation = Core.EntityManager.CreateEntity();

        var sender = RequestCraft(123, workstation);
        // 456 is not listed, so exactly one stop event is expected.
        RequestCraft(456, workstation);
        Core.SystemService.StartCraftingSystem.OnUpdate();

        var stop = Assert.Single(StopEvents());
        Assert.Equal(new StopCraftItemEvent { Workstation = workstation, RecipeGuid = new PrefabGUID(123) }, EntityUtil.Read<StopCraftItemEvent>(stop));
        Assert.Equal(sender, EntityUtil.Read<FromCharacter>(stop));
        Assert.Equal(NetworkEvents.EventId_StopCraftItemEvent, EntityUtil.Read<NetworkEventType>(stop).EventId);

        // Removing the first stop event keeps it out of the check made after the setting is turned
        // off.
        Core.EntityManager.DestroyEntity(stop);
        // The setting is changed after Start, so the empty result shows it is read again on each
        // update.
        Settings.CraftBlocker.Value = false;
        RequestCraft(123, workstation);
        Core.SystemService.StartCraftingSystem.OnUpdate();
        Assert.Empty(StopEvents());
    }

    [Fact]
    public void MissingListIsCreatedEmpty_CommentsAndUnparsableLinesAreSkipped()
    {
        WriteConfig(toggleMod: true, craftBlocker: true);
        Start();

        Assert.Equal("", File.ReadAllText(BlockFile));
        Assert.Empty(Database.BlockedCrafts);

        // Worked: #123 is a comment, abc does not parse, 456 survives trimming and the blank line
        // is skipped, which leaves only 456.
        File.WriteAllText(BlockFile, "#123\nabc\n 456 \n\n");
        // A new Database reloads the file into the static list.
        new Database();

        Assert.Equal([new PrefabGUID(456)], Database.BlockedCrafts);
    }
}
