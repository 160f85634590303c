/*
 * Harmony prefix that runs before each StartCraftingSystem update and cancels crafts of blocked
 * recipes. It does nothing until VAMP has initialized and while CraftBlocker is off. For each
 * pending start-craft event whose recipe is in Database.BlockedCrafts, it creates a new entity
 * shaped like a stop-craft network event. That entity names the same workstation and recipe and
 * carries the original FromCharacter, so the stop is attributed to the same player.
 */
using HarmonyLib;
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using Unity.Collections;
using Unity.Entities;
using VAMP;
using VAMP.Utilities;
using UnityEngine;
using Unity.Mathematics;
using ProjectM.Shared;
using ProjectM.Sequencer;
using ProjectM.Shared.Systems;
using CrimsonUtility.Structs;

[HarmonyPatch]
static class StartCraftingSystemPatch
{
    [HarmonyPatch(typeof(StartCraftingSystem), nameof(StartCraftingSystem.OnUpdate))]
    public static void Prefix(StartCraftingSystem __instance)
    {
        if (!VAMP.Core.hasInitialized)
        {
            return;
        }

        if (!Settings.CraftBlocker.Value)
        {
            return;
        }

        // The query is read into a Temp-allocated array, which is disposed at the end of the
        // method.
        var entities = __instance._StartCraftItemEventQuery.ToEntityArray(Allocator.Temp);

        foreach (Entity entity in entities)
        {
            DevUtil.Dump(entity, "CraftStart.txt");
            // Events without both the start-craft data and the sender's FromCharacter are ignored.
            if (EntityUtil.TryGetComponent(entity, out StartCraftItemEvent startCraftItemEvent)
                && EntityUtil.TryGetComponent(entity, out FromCharacter fromCharacter))
            {
                PrefabGUID recipeId = startCraftItemEvent.RecipeId;
                // The recipe prefab is looked up only if the collection map has the GUID;
                // otherwise Entity.Null is passed, which GetItemFromRecipePrefab turns into
                // PrefabGUID.Empty.
                GetItemFromRecipePrefab(VAMP.Core.SystemService.PrefabCollectionSystem._PrefabGuidToEntityMap.ContainsKey(recipeId) ? VAMP.Core.SystemService.PrefabCollectionSystem._PrefabGuidToEntityMap[recipeId] : Entity.Null);

                if (Database.BlockedCrafts.Contains(recipeId)) {
                    EntityManager entityManager = VAMP.Core.EntityManager;
                    Entity eventEntity = entityManager.CreateEntity(
                        ComponentType.ReadOnly<NetworkEventType>(),
                        ComponentType.ReadOnly<StopCraftItemEvent>(),
                        ComponentType.ReadOnly<FromCharacter>()
                    );

                    // The event id marks the entity as a stop-craft request, and the admin and
                    // debug flags are left off.
                    EntityUtil.Write(eventEntity, new NetworkEventType
                    {
                        EventId = NetworkEvents.EventId_StopCraftItemEvent,
                        IsAdminEvent = false,
                        IsDebugEvent = false,
                    });

                    EntityUtil.Write(eventEntity, new StopCraftItemEvent
                    {
                        Workstation = startCraftItemEvent.Workstation,
                        RecipeGuid = startCraftItemEvent.RecipeId,
                    });

                    EntityUtil.Write(eventEntity, fromCharacter);
                }
            }

        }

        entities.Dispose();
    }

    /// <summary>
    /// Returns the GUID of the first entry in the recipe's output buffer, or PrefabGUID.Empty when
    /// the entity does not exist or has no RecipeData.
    /// </summary>
    private static PrefabGUID GetItemFromRecipePrefab(Entity recipePrefab)
    {
        if (EntityUtil.Exists(recipePrefab) && EntityUtil.Has<RecipeData>(recipePrefab))
        {
            return EntityUtil.ReadBuffer<RecipeOutputBuffer>(recipePrefab)[0].Guid;
        }

        return PrefabGUID.Empty;
    }
}
