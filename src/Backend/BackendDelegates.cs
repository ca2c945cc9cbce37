/*
 * Global-namespace callback signatures for backend events: login, registration, connection result,
 * matchmaking, messages, social linking, user data and weekly challenges.
 */
using System;
using System.Collections.Generic;
using Core.API;

public delegate void OnBackendLoggedIn();
public delegate void OnBackendRegistered();
public delegate void OnConnectionResult(bool result);
public delegate void OnCredentialsAdded();
public delegate void OnGameMessageReceived(List<string> players, List<string> messages);
public delegate void OnMatchCreated();
public delegate void OnMatchJoined();
public delegate void OnMatchNotFound();
public delegate void OnPrivateMessageReceived(string player, string message);
public delegate void OnSocialAccountLinked();
public delegate void OnSocialAccountUnlinked();
/// <summary>
/// Passes a uint version with the retrieved string-keyed data, while OnUserDataUpdated reports only
/// the new version.
/// </summary>
public delegate void OnUserDataRetrieved(uint currentVersion, Dictionary<string, string> serverData);
public delegate void OnUserDataUpdated(uint newVersion);
public delegate void OnUserInfoUpdated();
/// <summary>
/// DateTime comes from the System namespace imported above.
/// </summary>
public delegate void OnWeeklyChallengeUpdate(DateTime lastUpdate, ChallengeState challenge);
