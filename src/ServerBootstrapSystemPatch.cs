using HarmonyLib;
using ProjectM;
using ProjectM.Network;
using Stunlock.Network;
using Unity.Entities;
using VAMP.Utilities;
using CrimsonUtility.Services;

/// <summary>
/// A player's connection starts an activity session, and a disconnection credits and closes it.
/// </summary>
[HarmonyPatch]
static class ServerBootstrapSystemPatch
{
    [HarmonyPatch(typeof(ServerBootstrapSystem), nameof(ServerBootstrapSystem.OnUserConnected))]
    [HarmonyPostfix]
    public static void OnUserConnected(ServerBootstrapSystem __instance, NetConnectionId netConnectionId)
    {
        ActivityTracking.AddData(GetPlatformId(__instance, netConnectionId));
    }

    // A prefix, because the system forgets the connection while it handles the disconnection.
    [HarmonyPatch(typeof(ServerBootstrapSystem), nameof(ServerBootstrapSystem.OnUserDisconnected))]
    [HarmonyPrefix]
    public static void OnUserDisconnected(ServerBootstrapSystem __instance, NetConnectionId netConnectionId)
    {
        ActivityTracking.LogTime(GetPlatformId(__instance, netConnectionId), false);
    }

    private static ulong GetPlatformId(ServerBootstrapSystem __instance, NetConnectionId netConnectionId)
    {
        int userIndex = __instance._NetEndPointToApprovedUserIndex[netConnectionId];
        Entity userEntity = __instance._ApprovedUsersLookup[userIndex].UserEntity;
        return EntityUtil.Read<User>(userEntity).PlatformId;
    }
}
