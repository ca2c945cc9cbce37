/*
 * Plain data classes for online play with no behavior of their own: friends with their stats and
 * presence, game invitations, per-sender mailboxes and messages, stats snapshots, and news items.
 * The two container types start with an empty list and a zero unread count, so a newly constructed
 * instance can be iterated or counted without null checks.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// PlayFab custom objects to handle notifications, friends, profile, etc.
/// </summary>
#region Custom PlayFab Objects

public class PlayFabFriend
{
    public string PlayFabID;
    public string DisplayName;
    public int PlayerAvatar;
    public int PlayerColor;
    public int Elo;
    public int Ranking;
    public int Points;
    public int Wins;
    public bool Busy;
    public bool Online;
}

/// <summary>
/// Holds a host plus three fixed player slots, each slot repeating the same ID, name, avatar,
/// color, difficulty and personality fields; Time is kept as a string rather than a parsed date.
/// </summary>
public class PlayFabInvitation
{
    public string HostID;
    public string HostName;
    public int HostAvatar;
    public int HostColor;

    public string GameID;
    public string Time;

    public string PlayerOneID;
    public string PlayerOneName;
    public int PlayerOneAvatar;
    public int PlayerOneColor;
    public string PlayerOneDifficulty;
    public string PlayerOnePersonality;

    public string PlayerTwoID;
    public string PlayerTwoName;
    public int PlayerTwoAvatar;
    public int PlayerTwoColor;
    public string PlayerTwoDifficulty;
    public string PlayerTwoPersonality;

    public string PlayerThreeID;
    public string PlayerThreeName;
    public int PlayerThreeAvatar;
    public int PlayerThreeColor;
    public string PlayerThreeDifficulty;
    public string PlayerThreePersonality;
}

public class PlayFabMailboxes
{
    /// <summary>
    /// Total unread count across all receivers; nothing here keeps it in step with each mailbox's
    /// own Unread value, so whoever fills the list must update both.
    /// </summary>
    public int Unread = 0;
    public List<PlayFabMailbox> Receivers = new List<PlayFabMailbox>();
}

public class PlayFabMailbox
{
    public int Unread = 0; //unread messages from this user
    public string Sender; //playfab id
    public string DisplayName;
    public int PlayerAvatar;
    public int PlayerColor;
    public string Message; //that was last sent 

    public string Time; //last message sent time
    public bool Mute; //ignore messages from this user
    public DateTime SortTime; //used to sort mailboxes in UI
}

public class PlayFabMessage
{
    public string Sender; //playfab id
    public string Message;
    public string Time;
}

public class PlayFabHeartbeatStats
{
    public int Elo;
    public int Ranking;
    public int Points;
    public int WinsTotal;
    public int WinStreak;
    public int Games;
}

public class PlayFabNewsItems
{
    public List<PlayFabNewsItem> Items = new List<PlayFabNewsItem>();
}

public class PlayFabNewsItem
{
    public int ID;
    public string Date;
    public string Title;
    public string Message;
}
#endregion
