/*
 * One player's accumulated online seconds for a week. While login is DateTime.MinValue the player
 * is treated as offline and LogTime adds nothing.
 */
using System;

namespace CrimsonUtility.Services;

public class ActivityData
{
    public ulong player_id { get; set; }
    public DateTime login { get; set; } = DateTime.MinValue;
    public double seconds { get; set; }

    public ActivityData() { }

    public ActivityData(ulong playerId) 
    {
        player_id = playerId;
        login = DateTime.Now;
        seconds = 0;
    }

    public void LogTime(bool isLoggedIn)
    {
        if (this.login == DateTime.MinValue)
        {
            return;
        }

        // Example: login 10:00:00 and a call at 10:03:10 adds 190 seconds; if the player is still
        // online, login moves to 10:03:10 so the next call counts only the new interval.
        seconds += (DateTime.Now - login).TotalSeconds;

        if (!isLoggedIn)
        {
            login = DateTime.MinValue;
        }
        else 
        {
            login = DateTime.Now;
        }
    }

    /// <summary>
    /// Returns the running total and resets it to zero, so each second is handed out once.
    /// </summary>
    public double SubmitTime()
    {
        double result = seconds;
        seconds = 0;
        return result;
    }
}
