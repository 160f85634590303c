using System;
using System.Collections.Generic;
using System.IO;

using System.Text.Json;
using System.Globalization;
using BepInEx.Logging;
using BepInEx;
using VAMP.Utilities;
using Unity.Entities;
using ProjectM.Network;
using VAMP.Services;
using UnityEngine;

namespace CrimsonUtility.Services;

/// <summary>
/// Keeps per-week activity lists keyed "YYYY-Www" in memory, and SubmitTimes writes them to
/// activity_tracking.json.
/// </summary>
public static class ActivityTracking
{
    public static string ActivityFile = Path.Combine(Plugin.ConfigFiles, "activity_tracking.json");
    
    /// <summary>
    /// On each save, weeks older than the week of the date this many weeks ago are removed.
    /// </summary>
    public static int DataRetentionWeeks = 5; // Number of weeks to keep data before periodic cleanup
    public static Dictionary<string, List<ActivityData>> ActivityByWeek { get; set; }
    /// <summary>
    /// Counts loop ticks since the last save.
    /// </summary>
    public static int loops = 0;

    public static void StartLoop() {
        VAMP.Core.StartCoroutine(Loop());
    }

    /// <summary>
    /// Loads at most once, and a non-null ActivityByWeek means already loaded. A missing file or a
    /// read or parse error starts with an empty dictionary.
    /// </summary>
    public static void InitializeData()
    {

        if (ActivityByWeek == null)
        {
            ActivityByWeek = new Dictionary<string, List<ActivityData>>();

            if (!Directory.Exists(Plugin.ConfigFiles))
            {
                Directory.CreateDirectory(Plugin.ConfigFiles);
            }

            if (File.Exists(ActivityFile))
            {
                try
                {
                    var activityFileContents = File.ReadAllText(ActivityFile);
                    ActivityByWeek = JsonSerializer.Deserialize<Dictionary<string, List<ActivityData>>>(activityFileContents);
                }
                catch (Exception ex)
                {
                    Plugin.LogInstance.LogError($"Error loading activity data: {ex.Message}");
                    ActivityByWeek = new Dictionary<string, List<ActivityData>>();
                }
            }
        }
    }

    public static string GetCurrentWeekKey()
    {
        return GetWeekKey(DateTime.Now);
    }

    /// <summary>
    /// Weeks start on Monday, and week 1 is the first week with four days in the new year.
    /// Early-January days that belong to the previous year's last week get that year, so 2021-01-01
    /// gives "2020-W53".
    /// </summary>
    public static string GetWeekKey(DateTime date)
    {
        var weekOfYear = ISOWeek.GetWeekOfYear(date);
        var year = date.Year;

        // Handle year boundary weirdness
        if (weekOfYear == 1 && date.Month == 12)
        {
            year++;
        }
        else if (weekOfYear >= 52 && date.Month == 1)
        {
            year--;
        }

        // Pads the week to two digits, so week 5 gives "2024-W05".
        return $"{year}-W{weekOfYear:D2}";
    }

    /// <summary>
    /// Creates the current week's bucket if it is missing. An existing entry restarts its session
    /// at now, and a new player gets an entry with zero seconds and login set to now.
    /// </summary>
    public static void AddData(ulong playerId)
    {
        InitializeData();
        
        var weekKey = GetCurrentWeekKey();
        
        // Ensure the current week exists in the dictionary
        if (!ActivityByWeek.ContainsKey(weekKey))
        {
            ActivityByWeek[weekKey] = new List<ActivityData>();
        }

        var current = ActivityByWeek[weekKey];
        if (current.Exists(x => x.player_id == playerId))
        {
            current.First(x => x.player_id == playerId).login = DateTime.Now;
        }
        else
        {
            current.Add(new ActivityData(playerId));
        }
    }

    /// <summary>
    /// Only updates players who already have an entry in the current week and never creates one.
    /// </summary>
    public static void LogTime(ulong playerId, bool isLoggedIn)
    {
        InitializeData();
        
        var weekKey = GetCurrentWeekKey();
        
        if (ActivityByWeek.ContainsKey(weekKey) && ActivityByWeek[weekKey].Exists(x => x.player_id == playerId))
        {
            ActivityByWeek[weekKey].First(x => x.player_id == playerId).LogTime(isLoggedIn);
        }
    }

    /// <summary>
    /// Ticks every entry in the current week. Online players keep an open session, and offline ones
    /// are credited up to now and then closed. Online players without an entry are not added here.
    /// </summary>
    public static void LogAll()
    {
        InitializeData();
        var weekKey = GetCurrentWeekKey();
        
        if (!ActivityByWeek.ContainsKey(weekKey))
        {
            ActivityByWeek[weekKey] = new List<ActivityData>();
        }

        // Online users are matched to entries by PlatformId against player_id.
        var usersOnline = PlayerService.GetUsersOnline().Select(x => EntityUtil.Read<User>(x)).ToList();

        foreach (var data in ActivityByWeek[weekKey]) 
        {
            data.LogTime(usersOnline.Exists(x => x.PlatformId == data.player_id));
        }
    }

    public static void SubmitTimes()
    {
        InitializeData();
        
        // Pruning runs before serializing, so the written file holds no weeks past retention as of
        // this save. The whole file is overwritten.
        RemoveOldData();
        
        var json = JsonSerializer.Serialize(ActivityByWeek);
        
        File.WriteAllText(ActivityFile, json);
    }

    public static void RemoveOldData()
    {
        if (ActivityByWeek == null) return;

        // With DataRetentionWeeks = 5, the cutoff is the week containing the date 35 days ago.
        // That week and later ones are kept.
        var cutoffWeek = GetWeekKey(DateTime.Now.AddDays(-DataRetentionWeeks * 7));
        var weeksToRemove = new List<string>();

        foreach (var weekKey in ActivityByWeek.Keys)
        {
            if (IsWeekOlderThan(weekKey, cutoffWeek))
            {
                weeksToRemove.Add(weekKey);
            }
        }

        // Keys are collected first and removed afterwards, because changing a Dictionary while
        // enumerating its Keys throws.
        foreach (var weekToRemove in weeksToRemove)
        {
            ActivityByWeek.Remove(weekToRemove);
        }

        if (weeksToRemove.Count > 0)
        {
            Plugin.LogInstance.LogInfo($"Removed {weeksToRemove.Count} weeks of old activity data older than {DataRetentionWeeks} weeks");
        }
    }

    // Helper method to compare week keys
    private static bool IsWeekOlderThan(string weekKey1, string weekKey2)
    {
        // Extract year and week number from week keys (e.g., "2024-W52")
        if (TryParseWeekKey(weekKey1, out var year1, out var week1) && 
            TryParseWeekKey(weekKey2, out var year2, out var week2))
        {
            if (year1 < year2) return true;
            if (year1 > year2) return false;
            return week1 < week2;
        }
        // Keys that fail to parse never count as older, so they are never pruned.
        return false;
    }

    // Helper method to parse week key into year and week number
    private static bool TryParseWeekKey(string weekKey, out int year, out int week)
    {
        year = 0;
        week = 0;
        
        if (string.IsNullOrEmpty(weekKey) || !weekKey.Contains("-W"))
            return false;
            
        // "2024-W05" splits into "2024" and "W05". A key with any other hyphen count is rejected.
        var parts = weekKey.Split('-');
        if (parts.Length != 2 || !parts[1].StartsWith("W"))
            return false;
            
        if (!int.TryParse(parts[0], out year))
            return false;
            
        return int.TryParse(parts[1].Substring(1), out week);
    }

    /// <summary>
    /// Get the N players with the lowest total activity time across recent weeks
    /// </summary>
    /// <param name="count">Number of players to return</param>
    /// <param name="numberOfWeeks">Number of recent weeks to consider (default: 4)</param>
    /// <returns>List of player IDs and their total activity time, sorted from lowest to highest</returns>
    public static List<(ulong playerId, double totalSeconds)> GetLowestActivityPlayers(int count, int numberOfWeeks = 4)
    {
        InitializeData();
        
        var weekKeys = GetRecentWeekKeys(numberOfWeeks);
        // Only players with at least one entry in the window appear, so a player with no entries
        // is not returned.
        var playerTotals = new Dictionary<ulong, double>();
        
        // Aggregate activity data from all recent weeks
        foreach (var weekKey in weekKeys)
        {
            if (ActivityByWeek.ContainsKey(weekKey))
            {
                foreach (var data in ActivityByWeek[weekKey])
                {
                    if (!playerTotals.ContainsKey(data.player_id))
                    {
                        playerTotals[data.player_id] = 0;
                    }
                    playerTotals[data.player_id] += data.seconds;
                }
            }
        }
        
        // Sort by total activity time and return the lowest N players
        return playerTotals
            .Select(kvp => (playerId: kvp.Key, totalSeconds: kvp.Value))
            .OrderBy(item => item.totalSeconds)
            .Take(count)
            .ToList();
    }

    /// <summary>
    /// Get the N players with the lowest total activity time from a specific list of player IDs
    /// </summary>
    /// <param name="playerIds">List of player IDs to consider</param>
    /// <param name="count">Number of players to return</param>
    /// <param name="numberOfWeeks">Number of recent weeks to consider (default: 4)</param>
    /// <returns>List of player IDs and their total activity time, sorted from lowest to highest</returns>
    public static List<(ulong playerId, double totalSeconds)> GetLowestActivityPlayers(List<ulong> playerIds, int count, int numberOfWeeks = 4)
    {
        InitializeData();
        
        if (playerIds == null || playerIds.Count == 0)
            return new List<(ulong, double)>();
        
        var weekKeys = GetRecentWeekKeys(numberOfWeeks);
        var playerTotals = new Dictionary<ulong, double>();
        // Every requested id starts at zero, so requested players with no activity rank lowest.
        // Duplicate ids collapse into one key.
        var targetPlayerSet = new HashSet<ulong>(playerIds);
        
        // Initialize all target players with 0 (in case they have no activity data)
        foreach (var playerId in playerIds)
        {
            playerTotals[playerId] = 0;
        }
        
        // Aggregate activity data from all recent weeks, but only for our target players
        foreach (var weekKey in weekKeys)
        {
            if (ActivityByWeek.ContainsKey(weekKey))
            {
                foreach (var data in ActivityByWeek[weekKey])
                {
                    if (targetPlayerSet.Contains(data.player_id))
                    {
                        playerTotals[data.player_id] += data.seconds;
                    }
                }
            }
        }
        
        // Sort by total activity time and return the lowest N players
        return playerTotals
            .Select(kvp => (playerId: kvp.Key, totalSeconds: kvp.Value))
            .OrderBy(item => item.totalSeconds)
            .Take(count)
            .ToList();
    }

    /// <summary>
    /// Get a player's total activity time across recent weeks
    /// </summary>
    /// <param name="playerId">Player ID</param>
    /// <param name="numberOfWeeks">Number of recent weeks to consider (default: 4)</param>
    /// <returns>Total activity time in seconds</returns>
    public static double GetPlayerTotalActivity(ulong playerId, int numberOfWeeks = 4)
    {
        InitializeData();
        
        var weekKeys = GetRecentWeekKeys(numberOfWeeks);
        double total = 0;
        
        foreach (var weekKey in weekKeys)
        {
            if (ActivityByWeek.ContainsKey(weekKey))
            {
                // Sums every entry for the player in that week, not just the first one.
                var playerData = ActivityByWeek[weekKey].Where(p => p.player_id == playerId);
                total += playerData.Sum(p => p.seconds);
            }
        }
        
        return total;
    }

    /// <summary>
    /// Get a player's activity time for a specific week
    /// </summary>
    /// <param name="playerId">Player ID</param>
    /// <param name="weekKey">Week key (format: YYYY-WXX)</param>
    /// <returns>Activity time in seconds for that week</returns>
    public static double GetPlayerWeeklyActivity(ulong playerId, string weekKey)
    {
        InitializeData();
        
        if (!ActivityByWeek.ContainsKey(weekKey))
            return 0;
            
        var playerData = ActivityByWeek[weekKey].FirstOrDefault(p => p.player_id == playerId);
        return playerData?.seconds ?? 0;
    }

    /// <summary>
    /// Get the N most recent week keys
    /// </summary>
    /// <param name="numberOfWeeks">Number of weeks to get</param>
    /// <returns>List of week keys, most recent first</returns>
    public static List<string> GetRecentWeekKeys(int numberOfWeeks)
    {
        // Steps back 7 days at a time from now, so the current week comes first. With 3 the dates
        // are now, now - 7 days and now - 14 days. Zero or a negative count gives an empty list.
        var weekKeys = new List<string>();
        var currentDate = DateTime.Now;
        
        for (int i = 0; i < numberOfWeeks; i++)
        {
            var weekDate = currentDate.AddDays(-i * 7);
            weekKeys.Add(GetWeekKey(weekDate));
        }
        
        return weekKeys;
    }

    /// <summary>
    /// Get activity summary for a player across recent weeks
    /// </summary>
    /// <param name="playerId">Player ID</param>
    /// <param name="numberOfWeeks">Number of recent weeks to analyze</param>
    /// <returns>Dictionary with week keys and activity times</returns>
    public static Dictionary<string, double> GetPlayerWeeklyBreakdown(ulong playerId, int numberOfWeeks = 8)
    {
        InitializeData();
        
        var weekKeys = GetRecentWeekKeys(numberOfWeeks);
        var breakdown = new Dictionary<string, double>();
        
        foreach (var weekKey in weekKeys)
        {
            breakdown[weekKey] = GetPlayerWeeklyActivity(playerId, weekKey);
        }
        
        return breakdown;
    }

    public static System.Collections.IEnumerator Loop()
    {
        while(true) 
        {
            // Runs forever: every 190 seconds it ticks the current week and then saves.
            yield return new WaitForSeconds(190);

            LogAll();

            loops++;

            // loops is at least 1 after each increment, so every tick saves. A higher threshold
            // would save less often.
            if (loops >= 1) 
            {
                SubmitTimes();
                loops = 0;
            }
        }
    }
}
