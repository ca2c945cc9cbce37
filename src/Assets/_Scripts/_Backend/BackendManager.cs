/*
 * Keeps one client's account, social, statistics and online-match state in step with PlayFab and
 * Photon. Every login path ends in LoginResponse, which reads title settings, statistics and
 * stored data, then requests a Photon token; the token response marks the player logged in and
 * builds the chat client. While logged in, Update runs a periodic heartbeat, replays changes
 * cached in PlatformManager while offline, retries matchmaking and start calls, and starts
 * countdown matches. During a match, local engine moves become numbered Photon events, and
 * received events are applied to the engine or queued until this client reaches their phase.
 */
using UnityEngine;
using System.Collections.Generic;
using Photon;
using PlayFab;
using PlayFab.ClientModels;
using DG.Tweening;
using Facebook.Unity;
using System.Text.RegularExpressions;
using System;
using I2.Loc;
using PlayFab.DataModels;
using PlayFab.Json;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

using Firebase.Messaging;

public delegate void OnBackendRegistered();
public delegate void OnBackendLoggedIn();
public delegate void OnCredentialsAdded();
public delegate void OnSocialAccountLinked();
public delegate void OnSocialAccountUnlinked();
/// <summary>
/// Carries the server's user data version with every key/value pair, so a listener can compare
/// versions before applying the data.
/// </summary>
public delegate void OnUserDataRetrieved(long version, Dictionary<string, string> userData);
public delegate void OnUserDataUpdated(long version);
public delegate void OnUserInfoUpdated();
/// <summary>
/// Raised from both LoginResponse and GetTitleDataResponse with the parsed last-update time and the
/// weekly challenge state, which title data stores as JSON.
/// </summary>
public delegate void OnWeeklyChallengeUpdate(DateTime lastUpdate, Core.API.ChallengeState serverState);
public delegate void OnMatchJoined();
public delegate void OnMatchCreated();
public delegate void OnMatchNotFound();
public delegate void OnConnectionResult(bool successful);
public delegate void OnGameMessageReceived(List<string> senders, List<string> messages);

public class BackendManager : PunBehaviour, IChatClientListener {
    /*
     * BackendManager is a global object for PlayFab and Photon communication.
     * 
     * TitleData is read on login for versioning, matchmaking, ranking and paywall settings.
     * The CreatureCreatorDatabase is stored as json on the UserReadOnlyData for logged in players.
     */

    // Login
    private string _playFabID;
    private string _photonToken;
    /// <summary>
    /// Chooses which callback fires once the Photon token arrives: Steam and device logins set it,
    /// so OnLoginSilent fires; email and Facebook logins clear it, so OnLogin fires.
    /// </summary>
    private bool _silentLogin;

    // General
    private bool _offlineUpdating;
    /// <summary>
    /// Time of the last offline replay step. It starts negative, and Update only replays once it is
    /// positive, which first happens on a successful request while Online is false. Later replays
    /// wait OFFLINE_UPDATE_INTERVAL seconds from this value.
    /// </summary>
    private float _offlineUpdateTime = -10.0f;
    /// <summary>
    /// The three fields below hold the value sent in the latest request, so its response can commit
    /// it or its error handler can put it in the offline cache.
    /// </summary>
    private string _displayNameUpdating;
    private string _emailUpdating;
    private string _passwordUpdating;

    // Accounts
    private string _email;
    /// <summary>
    /// Link flags are set from the linked accounts in the login profile, from newly created Steam
    /// or device accounts, and by link and unlink responses; Logout clears all four.
    /// </summary>
    private bool _linkToSteam;         private bool _linkToFacebook;
    private bool _linkToIOS;           private bool _linkToAndroid;
    private string _facebookName;

    // Friends
    private PlayFabFriend _foundPlayer;
    /// <summary>
    /// Shared by AddFriend, RemoveFriend and MutePlayer to remember which ID the current request is
    /// about; the response and error handlers use it to find or add the offline cache entry.
    /// </summary>
    private string _pendingPlayFabID;
    private List<PlayFabFriend> _friends = new List<PlayFabFriend>();

    // Invitations
    private PlayFabInvitation _acceptedInvitation;
    /// <summary>
    /// Invitations come from each heartbeat; index 0 is the one CurrentInvitation exposes and
    /// AcceptInvitation and DeclineInvitation act on.
    /// </summary>
    private List<PlayFabInvitation> _invitations = new List<PlayFabInvitation>();
    /// <summary>
    /// IDs reported by the heartbeat as declined, rebuilt on every heartbeat.
    /// </summary>
    private List<string> _declinedInvitations = new List<string>();

    // Mailbox
    private string _currentInbox;
    /// <summary>
    /// One receiver entry per conversation partner, with per-partner and total unread counts;
    /// heartbeats, friend list loads and AddFriend keep it in step.
    /// </summary>
    private PlayFabMailboxes _mailbox = new PlayFabMailboxes();
    /// <summary>
    /// Maps a partner's PlayFab ID to the messages last fetched for that conversation; GetInbox
    /// creates empty entries on first access.
    /// </summary>
    private Dictionary<string, List<PlayFabMessage>> _inboxes = new Dictionary<string, List<PlayFabMessage>>();
    /// <summary>
    /// PlayFab IDs of muted players, replaced by each heartbeat that returns a non-empty list;
    /// OnGetMessages drops chat from these IDs.
    /// </summary>
    private List<string> _muteList = new List<string>();
    private List<PlayFabNewsItem> _newsItems = new List<PlayFabNewsItem>();

    //single player
    public OnBackendRegistered OnRegistered;
    public OnBackendLoggedIn OnLogin;
    public OnBackendLoggedIn OnLoginSilent;
    /// <summary>
    /// The single-player result whose upload is in flight, so the response can remove it from the
    /// offline cache by identity and the error handler can add it.
    /// </summary>
    private GameResultState _pendingSPGame;
    public OnCredentialsAdded OnCredentialsGiven;
    public OnUserInfoUpdated OnEmailRecoverySent;
    public OnSocialAccountLinked OnLinkedAccount;
    public OnSocialAccountUnlinked OnUnlinkedAccount;
    public OnUserDataRetrieved OnRetrievedUserData;
    public OnUserDataUpdated OnUserDataUploaded;
    public OnUserInfoUpdated OnUserInformationUpdated;
    public OnWeeklyChallengeUpdate OnWeeklyChallengeUpdated;

    //multiplayer
    public OnMatchJoined OnJoinMatch;
    public OnMatchCreated OnCreateMatch;
    public OnMatchNotFound OnNoMatchFound;
    public OnConnectionResult OnConnectServer;
    public OnConnectionResult OnReconnectMatchResult;
	public OnGameMessageReceived OnGameMessage;

    // Constants
    public const string SELECTED_AVATAR = "badge_avatar";
    public const string SELECTED_AVATAR_COLOR = "badge_avatar_color";
    public const string PROFILE_PICTURE = "profile_picture";
    public const string PROFILE_COLOR = "profile_color";
    public const string CAMPAIGN_NORMAL_PROGRESS = "campaign_progress_n";
    public const string CAMPAIGN_NORMAL_CACHED = "campaign_progress_nc";
    public const string CAMPAIGN_NORMAL_DONE = "campaign_progress_nd";
    public const string CAMPAIGN_HARD_ENABLED = "campaign_enabled_h";
    public const string CAMPAIGN_HARD_PROGRESS = "campaign_progress_h";
    public const string CAMPAIGN_HARD_CACHED = "campaign_progress_hc";
    public const string CAMPAIGN_HARD_DONE = "campaign_progress_hd";
    public const string CAMPAIGN_ONBOARDED = "campaign_onboarded_apk";
    public const string CUSTOM_TURN_TIME = "turn_time";
    public const string CUSTOM_SIMUL_PLAY = "simul_play";
    public const string CUSTOM_KS_CARDS = "ks_cards";
    public const string CUSTOM_CLIMATE = "climate";
    public const string CUSTOM_BIOME = "biome";
    public const string CUSTOM_CHALLENGE = "challenge";
    private const string PLAY_FAB_TITLE_ID = "PLAYFAB_TITLE_ID";
    public const string STAT_ELO = "elo";
    public const string STAT_RANKING = "ranking";
    public const string STAT_POINTS = "points";
    public const string STAT_PLAYER_AVATAR = "playerAvatar";
    public const string STAT_PLAYER_COLOR = "playerColor";
    public const string STAT_GAMES_TOTAL = "gamesTotal";
    public const string STAT_GAMES_FINISHED = "gamesFinished";
    public const string STAT_WINS_SEASON = "winsSeason";
    public const string STAT_WINS_TOTAL = "winsTotal";
    public const string STAT_WIN_STREAK = "winStreak";
    public const string STAT_BUSY = "busy";
    public const string STAT_HEARTBEAT = "heartbeat";
    public const string MATCHMADE = "matchmade";
    public const string PRIVATE_GAME = "privateGame";
    public const string HEARTBEAT_INTERVAL = "HeartbeatTime";
    public const string OFFLINE_TIME = "OfflineTime";
    public const string MATCHMADE_SIMUL_PLAY = "MatchmadeSimulPlay";
    public const string MATCHMADE_MAX_HUMANS = "MatchmadeMaxHumans";
    public const string MATCHMADE_ATTEMPT_TIME = "MatchmadeAttemptTime";
    public const string MATCHMADE_EXPAND_TIME = "MatchmadeExpandTime";
    public const string MATCHMADE_FUZZY_TIME = "MatchmadeFuzzyTime";
    public const string MATCHMADE_TWO_TIME = "MatchmadeTwoTime";
    public const string MATCHMADE_THREE_TIME = "MatchmadeThreeTime";
    public const string MATCHMADE_FOUR_TIME = "MatchmadeFourTime";
    public const string MATCHMADE_EMPTY_CHANCE = "MatchmadeEmptyChance";
    public const string LAST_CHALLENGE = "LastChallengeUpdate";
    public const string WEEKLY_CHALLENGE = "WeeklyChallenge";
    public const string CURRENT_VERSION = "CurrentVersion";
    public const string UPCOMING_VERSION = "UpcomingVersion";
    public const string TWO_PLAYER_CARDS = "TwoPlayerCards";
    public const string MAX_RANKING_TOTAL = "MaxRankingTotal";
    public const string MAX_RANKING_BEGINNER = "MaxRankingBeginner";
    public const string MAX_RANKING_INTERMEDIATE = "MaxRankingIntermediate";
    public const string MAX_RANKING_ADVANCED = "MaxRankingAdvanced";
    public const string MAX_RANKING_SINGLE = "MaxRankingSingle";
    public const string MAX_RANKING_LOSE = "MaxRankingLose";
    public const string POINTS_TO_RANK = "PointsToRanking";
    public const string SPECIES_AVATAR = "species_avatar_";
    public const string CREATURE_DATA = "creatureData";
    public const string CREATURE_ENABLED = "CreatureCreatorEnabled";
    public const string ANNOUNCEMENTS = "Announcements";
    public const string PAYWALL_PRICE = "PaywallPrice";
    public const string PAYWALL_REGULAR = "PaywallRegular";
    public const string PAYWALL_SALE = "PaywallSale";
    public const string PAYWALL_SALE_ACTIVE = "PaywallSaleActive";
    public const string POSTCARD = "PostcardAndroid";

    /// <summary>
    /// Seconds Update waits after the last replay step before sending the next queued offline
    /// change.
    /// </summary>
    private const int OFFLINE_UPDATE_INTERVAL = 5;
    
    /// <summary>
    /// The configured MatchmadeMaxHumans value is clamped into MINIMUM_PLAYERS..MAXIMUM_PLAYERS
    /// before it becomes a room's MaxPlayers. AdjustMatchTimes also uses these bounds to recognise
    /// one, two or three other players in the room.
    /// </summary>
    private const byte MINIMUM_PLAYERS = 2;
    private const byte MAXIMUM_PLAYERS = 4;
    /// <summary>
    /// Used until login or GetTitleData replaces it with the TwoPlayerCards title value.
    /// </summary>
    private const int DEFAULT_TWO_PLAYER_CARDS = 60;
    private const int MAX_USERNAME = 20;
    /// <summary>
    /// Number of species avatars checked at login; each has its own read-only data key built from
    /// SPECIES_AVATAR and a two-digit index.
    /// </summary>
    private const int TOTAL_AVATARS = 28;

    /// <summary>
    /// Room options for every created or joined match room. Photon's PlayerTtl is in milliseconds,
    /// so a dropped player keeps their slot for 30 seconds and can rejoin within that time.
    /// </summary>
    private const int MATCH_PLAYER_TTL = 30000;
    private const int MATCH_ROOM_TTL = 0;
    /// <summary>
    /// Seconds before repeating the startGame or rejoinGame script call after the server answered
    /// that it was still updating the game state.
    /// </summary>
    private const float RETRY_RELOAD_TIME = 2.0f;

    /// <summary>
    /// Start time of the last heartbeat. Update sends the next one after _heartbeatInterval
    /// seconds, and GetFriendListResponse also resets this time.
    /// </summary>
    private float _heartbeatTime = -10.0f;

    //matchmaking
    private const string VERSION_FILTER = "C0";
    /// <summary>
    /// VERSION_FILTER and ELO_FILTER are the room property keys exposed to the SQL lobby;
    /// CreateMatchmakingRoom stores VERSION_BASE and the ranking bucket under them, and
    /// FindMatchmakingRoom builds its SQL filter from the same keys.
    /// </summary>
    private const byte VERSION_BASE = 0;
    private const byte VERSION_FLIGHT = 1;
    private const byte VERSION_CLIMATE = 2;
    private const byte VERSION_BEGINNING = 3;
    private const string ELO_FILTER = "C1";

    /// <summary>
    /// Seconds in one day; _mpTime shows this while the player still has currency.
    /// </summary>
    private const int FULL_DAY = 86400;

    /// <summary>
    /// Countdown, in seconds, before a matchmade room starts once two, three or four players are in
    /// it; AdjustMatchTimes restarts it from each join, and title data replaces these defaults.
    /// </summary>
    private float _joinTwoTime = 60.0f;        //60 seconds +
    private float _joinThreeTime = 30.0f;      //30 seconds +
    private float _joinFourTime = 5.0f;        //5 seconds +

    /// <summary>
    /// MaxPlayers for created matchmade rooms and the expected size passed to JoinRandomRoom.
    /// </summary>
    private byte _matchmadeMaxHumans = 4;
    /// <summary>
    /// Private room name waiting for the Photon master connection; OnConnectedToMaster joins it and
    /// clears it.
    /// </summary>
    private string _privateRoom = string.Empty;

    /// <summary>
    /// Per-phase match state: _phasePlayerCheck marks the phases this client has reached, so events
    /// for phases it has not reached are queued. _phaseActionCount holds the next action index per
    /// player slot for each phase. EnterGame fills both, with four slots for every phase.
    /// </summary>
    private Dictionary<Core.API.Phase, bool> _phasePlayerCheck = new Dictionary<Core.API.Phase, bool>();
    private Dictionary<Core.API.Phase, List<int>> _phaseActionCount = new Dictionary<Core.API.Phase, List<int>>();

    // Custom
    private int _optionsTurnTime;
    private bool _optionsSimulPlay;
    private bool _optionsKSCards;
    private bool _optionsClimate;
    private int _optionsBiome;
    private int _optionsChallenge;

    // Title
    private int _twoPlayerCards = DEFAULT_TWO_PLAYER_CARDS;
    /// <summary>
    /// Ranking thresholds, where lower rankings are better. ShouldSaveRankingResults compares the
    /// player's ranking against them to choose which AI difficulties count, and ConvertEloToBucket
    /// subtracts the ranking from _maxRankTotal.
    /// </summary>
    private int _maxRankTotal = 24;
    private int _maxRankBeginner = 19;
    private int _maxRankIntermediate = 17;
    private int _maxRankAdvanced = 15;
    private int _maxRankSingle = 13;
    private int _maxRankLose = 10;
    private int _pointsToRank = 4;
    /// <summary>
    /// Seconds between heartbeats. _offlineInterval is how recent a friend's heartbeat must be for
    /// that friend to count as online.
    /// </summary>
    private float _heartbeatInterval = 300.0f;
    private float _offlineInterval = 300.0f;

    // Statistics
    private int _gamesTotal;
    private int _gamesFinished;
    private int _winsSeason;
    private int _winsTotal;
    private int _winStreak;
    /// <summary>
    /// Currency balance read at login and from each heartbeat. _mpTime holds seconds and counts
    /// down in Update only while the balance is zero or less.
    /// </summary>
    private int _mpCurrency;
    private float _mpTime;
    private int _elo;
    private int _ranking;
    private int _points;
    /// <summary>
    /// Ranking bucket from ConvertEloToBucket; it seeds the matchmaking search range and the
    /// ELO_FILTER value of rooms this client creates.
    /// </summary>
    private int _eloBucket;
    private int _playerAvatar;
    private int _playerColor;
    private int _speciesAvatar;
    private int _speciesColor;

    // Paywalls
    private bool _paywallSaleActive;
    private string _paywallPrice;
    private string _paywallRegular;
    private string _paywallSale;

    // Campaign
    private bool _campaignOnboared;

    // Photon
    //room settings
    private TypedLobby PRIVATE_LOBBY = new TypedLobby("Private", LobbyType.Default);
    /// <summary>
    /// Private rooms live in a default lobby and are created invisible. Matchmade rooms use an SQL
    /// lobby, so JoinRandomRoom can filter them by their custom properties.
    /// </summary>
    private TypedLobby MATCH_LOBBY = new TypedLobby("Match", LobbyType.SqlLobby);
    
    /// <summary>
    /// One Photon event, code plus payload, held so it can be applied later: either rebuilt from a
    /// reloaded server state or delayed because it arrived too early.
    /// </summary>
    private class PhotonQueuedEvent {
        public byte EventID;
        public ExitGames.Client.Photon.Hashtable EventData;

        public PhotonQueuedEvent(byte eventID, ExitGames.Client.Photon.Hashtable eventData) {
            EventID = eventID;
            EventData = eventData;
        }
    }

    /// <summary>
    /// The two, three and four times record when that many players were first present, for the
    /// start analytics. Attempt, expand, fuzzy and empty-chance values come from title data.
    /// </summary>
    private float _searchStartTime = -1.0f;          //general matchmaking start time
    private float _searchTwoTime = -1.0f;            //time when 2 needed players joined
    private float _searchThreeTime = -1.0f;          //time when 3 needed players joined
    private float _searchFourTime = -1.0f;           //time when 4 needed players joined
    private float _searchAttemptTime = -1.0f;        //max attempt time in seconds
    private float _searchExpandTime = -1.0f;         //expand range every time
    private float _searchEmptyChance = 0.25f;           //% chance before creating new room when no rooms available
    private float _searchFuzzyTime = -1.0f;          //actual time variance, uses attempt time to randomize
    /// <summary>
    /// When Update next calls FindMatchmakingRoom while _matchmadeSearching is set.
    /// </summary>
    private float _searchNextTime = -1.0f;           //time of next attempt

    /// <summary>
    /// _searchMin and _searchMax bound the ranking buckets accepted by the room filter; they start
    /// at the player's own bucket and widen as _searchExpansion grows.
    /// </summary>
    private int _searchMax;
    private int _searchMin;
    private int _clientsReady;
    private int _searchExpansion;

    /// <summary>
    /// _connectMatchmaking and _connectPrivate record what OnConnectedToMaster should do once the
    /// master connection comes up. _matchmadeSearching arms Update's search retry.
    /// </summary>
    private bool _matchmadeSimulPlay;
    private bool _matchmadeSearching;
    private bool _connectMatchmaking;
    private bool _connectPrivate;

    /// <summary>
    /// Together with _retryReload, makes Update repeat the start or rejoin script call
    /// RETRY_RELOAD_TIME seconds after the server reported it was busy.
    /// </summary>
    private float _retryReloadTime = -1.0f;
    private bool _retryReload;
    /// <summary>
    /// Room of an unfinished game, from read-only data at login or from a reconnect;
    /// GetPhotonTokenResponse turns a non-empty value into HasActiveGame.
    /// </summary>
    private string _reloadingRoom;
    /// <summary>
    /// Set while a started or rejoined game replays up to the phase the server stored;
    /// OnNewPhaseAvailable clears it once that phase arrives.
    /// </summary>
    private bool _loading;
    private Core.API.Phase _loadingPhase;
    /// <summary>
    /// _queryingPhoton is set while a create, join or rejoin is outstanding, and _exitingPhoton
    /// marks a leave deferred until it answers. _hadMatchStart carries across a reconnect whether
    /// the match had begun. _quitting drives the two-step DisconnectBackend.
    /// </summary>
    private bool _reconnecting;
    private bool _queryingPhoton;
    private bool _exitingPhoton;
    private bool _hadMatchStart;
    private bool _quitting;

    /// <summary>
    /// Built anew for every Photon token and connected from Update only while the player is in a
    /// room.
    /// </summary>
    private ChatClient _chatClient;
    private RaiseEventOptions _webhookOptions;
    /// <summary>
    /// Static analytics payload reused for every LogCustomEvent call; it is cleared and refilled
    /// before each use.
    /// </summary>
    private static Dictionary<string, object> _eventData = new Dictionary<string, object>();

    /// <summary>
    /// Parallel lists, one entry per player in the current room, always added and removed together
    /// so the same index describes the same player in each.
    /// </summary>
    private List<string> _matchIDs = new List<string>();
    private List<string> _matchNames = new List<string>();
    private List<int> _matchAvatars = new List<int>();
    private List<int> _matchColors = new List<int>();
    /// <summary>
    /// Nicknames of players who left after the match started but before the game state was set up;
    /// Update drops them from the engine once a real phase is active.
    /// </summary>
    private List<string> _pendingLeft = new List<string>();

    /// <summary>
    /// Reused by OnGetMessages for each batch it passes to OnGameMessage.
    /// </summary>
    private List<string> _gameMessageSenders = new List<string>();
    private List<string> _gameMessages = new List<string>();

    /// <summary>
    /// Reused by GetPreviousGameMessages, which hands these same lists to its caller.
    /// </summary>
    private List<string> _previousGameMessageSenders = new List<string>();
    private List<string> _previousGameMessages = new List<string>();

    /// <summary>
    /// Restored from the offline cache in Awake, and replaced from read-only data at login unless
    /// an offline upload is still pending.
    /// </summary>
    private CreatureCreatorDatabase _creatureCreatorDatabase = new CreatureCreatorDatabase();

    /// <summary>
    /// _loadingEvents holds actions rebuilt from a rejoined server state, in stored order.
    /// _pendingEvents holds live events that arrived before this client could apply them.
    /// OnNewPhaseAvailable drains both.
    /// </summary>
    private Queue<PhotonQueuedEvent> _loadingEvents = new Queue<PhotonQueuedEvent>();
    private Queue<PhotonQueuedEvent> _pendingEvents = new Queue<PhotonQueuedEvent>();

    /// <summary>
    /// Short keys for Photon event payloads; they match the field names of the stored actions that
    /// RejoinGameResponse rebuilds into events.
    /// </summary>
    private const string EVENT_DATA_GAME_START_INFO = "gs";
    private const string EVENT_DATA_ACTION_INDEX = "i";
    private const string EVENT_DATA_PLAYER_INDEX = "p";
    private const string EVENT_DATA_SPECIES_INDEX = "s";
    private const string EVENT_DATA_CARD_INDEX = "c";
    private const string EVENT_DATA_CARD_COUNT = "cc";
    private const string EVENT_DATA_TRAIT_SLOT = "t";
    private const string EVENT_DATA_TRAIT_ACTION = "a";
    private const string EVENT_DATA_NEW_SPECIES_DIRECTION = "d";
    private const string EVENT_DATA_PREY_PLAYER = "pp";
    private const string EVENT_DATA_PREY_SPECIES = "ps";
    private const string EVENT_DATA_PHASE = "ph";
    private const string EVENT_DATA_IS_AUTOFEED = "iaf";

    private const string EVENT_DATA_IS_TIMER_ENABLED = "te";
    private const string EVENT_DATA_TIME_LIMIT = "tl";
    private const string EVENT_DATA_PRIVATE = "MP";

    /// <summary>
    /// Photon event codes raised and handled here. RejoinGameResponse casts each stored action's
    /// code to a byte and compares it with these values, so they must match what the server
    /// records.
    /// </summary>
    private const byte EVENT_GAME_START = 1;
    private const byte EVENT_CLIENT_GAME_READY = 2;
    private const byte EVENT_GAME_START_DATA = 3;
    private const byte EVENT_CLIENT_PHASE_READY = 4;
    private const byte EVENT_FOOD_CARD_PLAY = 5;
    private const byte EVENT_TRAIT_PLAY_ACTION = 6;
    private const byte EVENT_TRAIT_PLAY_END = 7;
    private const byte EVENT_TRAIT_PLAY_UNDO = 8;
    private const byte EVENT_FEEDING_WATERING_HOLE = 9;
    private const byte EVENT_FEEDING_CARNIVORE = 10;
    private const byte EVENT_FEEDING_INTELLIGENCE = 11;
    private const byte EVENT_FEEDING_SKIP = 12;

    private const byte EVENT_TIMER_START = 13;
    private const byte EVENT_DROP_PLAYER = 14;
    private const byte EVENT_DEALT_CARDS = 15;

    private const byte EVENT_HOST_DROPPED = 16;

    /// <summary>
    /// Delegates are created once in Awake and kept in fields, so DisableLocalEvents removes the
    /// same instances EnableLocalEvents added.
    /// </summary>
    private Core.API.OnPhaseChange _newPhaseHandler;
    private Core.API.OnPhaseChange _phaseChangeHandler;
    private Core.API.MPOnPlayFoodCard _playFoodHandler;
    private Core.API.MPOnTraitPlayAction _traitPlayHandler;
    private Core.API.MPOnPlayerEvent _undoTraitPlayHandler;
    private Core.API.MPOnPlayerEvent _endTraitPlayHandler;
    private Core.API.MPOnEatWateringHole _wateringHoleHandler;
    private Core.API.MPOnEatCarnivore _carnivoreHandler;
    private Core.API.MPOnIntelligenceDiscard _intelligenceDiscardHandler;
    private Core.API.MPOnPlayerEvent _skipFeedingHandler;
    private Core.API.MPOnSetTimer _setTimer;
    private Core.API.MPOnPlayerDropEvent _dropPlayer;
    
    /// <summary>
    /// Sets up everything needed before any login: the PlayFab title, the Photon event hook,
    /// Facebook init, and the Firebase push callbacks.
    /// </summary>
    private void Awake() {
        PlayFabSettings.TitleId = PLAY_FAB_TITLE_ID;
        _twoPlayerCards = DEFAULT_TWO_PLAYER_CARDS;

        PhotonNetwork.OnEventCall += OnEvent;
        // Events sent with these options are also forwarded to the Photon webhook. Game-state
        // events use them; the timer and host-drop events are sent without them.
        _webhookOptions = new RaiseEventOptions() { ForwardToWebhook = true };

        FB.Init(OnFacebookInitialized);

        // Starts from the cached campaign flag so the value is known offline; LoginResponse
        // replaces it when read-only data has the key.
        _campaignOnboared = PlatformManager.Instance.OfflineCampaignCache;

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;

        ClearPreviousError();

        // A creature database still waiting to upload is loaded back, so local unlocks made
        // offline are kept until Update sends them.
        if (PlatformManager.Instance.OfflineCreature && !string.IsNullOrEmpty(PlatformManager.Instance.OfflineCreatureCache)) {
            _creatureCreatorDatabase = JsonUtility.FromJson<CreatureCreatorDatabase>(PlatformManager.Instance.OfflineCreatureCache);
        }

        // The handler delegates are bound once here; EnableLocalEvents and DisableLocalEvents only
        // attach and detach them.
        _newPhaseHandler = OnNewPhaseAvailable;
        _phaseChangeHandler = OnPhaseChanged;
        _playFoodHandler = MPOnPlayFoodCard;
        _traitPlayHandler = MPOnTraitPlayAction;
        _undoTraitPlayHandler = MPOnUndoTraitPlayAction;
        _endTraitPlayHandler = MPOnEndTraitsPlayTurn;
        _wateringHoleHandler = MPOnEatWateringHole;
        _carnivoreHandler = MPOnEatCarnivore;
        _intelligenceDiscardHandler = MPOnIntelligenceDiscard;
        _skipFeedingHandler = MPOnSkipFeedingTurn;
        _setTimer = MPOnSetTimer;
        _dropPlayer = MPOnDropPlayer;
    }

    private void OnFacebookInitialized() {

    }

    /// <summary>
    /// Per-frame driver: chat upkeep, the heartbeat, one offline replay step, then at most one of
    /// the match branches (search retry, start countdown, start retry, rejoin retry, pending
    /// drops), and finally the currency timer.
    /// </summary>
    private void Update() {
        // Chat only runs while in a room. A chat client that is disconnected or disconnecting gets
        // fresh auth values and reconnects.
        if (_chatClient != null && IsInGame) {
            switch (_chatClient.State) {
                case ChatState.DisconnectingFromNameServer:
                case ChatState.DisconnectingFromFrontEnd:
                case ChatState.Uninitialized:
                case ChatState.Disconnected:
                    SetChatAuthValues();
                    _chatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, Application.version, _chatClient.AuthValues);
                    break;
                default:
                    break;
            }
            // The room name doubles as the chat channel; it is subscribed once per room.
            if (PhotonNetwork.room != null && !_chatClient.PublicChannels.ContainsKey(PhotonNetwork.room.Name)) {
                _chatClient.Subscribe(new string[] { PhotonNetwork.room.Name });
            }
            // Service pumps chat traffic, so chat callbacks only fire from inside this call.
            _chatClient.Service();
        }
        // The heartbeat fires every _heartbeatInterval seconds while logged in.
        if (IsLoggedIn && Time.time >= _heartbeatTime + _heartbeatInterval) {
            OnHeartbeat();
        }
        // Sends one cached offline change per step, in fixed priority: display name, email,
        // avatar, campaign, mute, add friend, remove friend, single-player ranking, then creature
        // data. Each response or error clears _offlineUpdating, and a success also moves
        // _offlineUpdateTime, so the next change waits another interval. A flag whose cache turns
        // out empty is just cleared.
        if (Online && !_offlineUpdating && _offlineUpdateTime > 0.0f && Time.time > _offlineUpdateTime + OFFLINE_UPDATE_INTERVAL) {
            if (PlatformManager.Instance.OfflineDisplayName) {
                Debug.Log(Time.time + ": Attempting Display Name ");
                if (string.IsNullOrEmpty(PlatformManager.Instance.OfflineDisplayNameCache)) {
                    PlatformManager.Instance.OfflineDisplayName = false;
                } else {
                    _offlineUpdating = true;
                    UpdateDisplayName(PlatformManager.Instance.OfflineDisplayNameCache);
                }
            } else if (PlatformManager.Instance.OfflineEmail) {
                Debug.Log(Time.time + ": Attempting Email");

                if (string.IsNullOrEmpty(PlatformManager.Instance.OfflineEmailCache)) {
                    PlatformManager.Instance.OfflineEmail = false;
                } else {
                    _offlineUpdating = true;
                    UpdateEmail(PlatformManager.Instance.OfflineEmailCache);
                }
            } else if (PlatformManager.Instance.OfflineAvatar) {
                Debug.Log(Time.time + ": Attempting Avatar");
                _offlineUpdating = true;
                UpdateAvatarData();
            } else if (PlatformManager.Instance.OfflineCamapign) {
                Debug.Log(Time.time + ": Attempting Campaign");
                _offlineUpdating = true;
                UpdateCampaignProgress();
            } else if (PlatformManager.Instance.OfflineMute) {
                // The mute, add-friend and remove-friend caches are consumed from the front; their
                // response handlers remove the sent ID by value and keep the flag set while
                // entries remain.
                if (PlatformManager.Instance.OfflineMuteCache.Count > 0) {
                    Debug.Log(Time.time + ": Attempting Mute");
                    _offlineUpdating = true;
                    MutePlayer(PlatformManager.Instance.OfflineMuteCache[0], true);
                } else {
                    PlatformManager.Instance.OfflineMute = false;
                }
            } else if (PlatformManager.Instance.OfflineAddFriend) {
                if (PlatformManager.Instance.OfflineAddFriendCache.Count > 0) {
                    Debug.Log(Time.time + ": Attempting Add Friend");
                    _offlineUpdating = true;
                    AddFriend(PlatformManager.Instance.OfflineAddFriendCache[0]);
                } else {
                    PlatformManager.Instance.OfflineAddFriend = false;
                }
            } else if (PlatformManager.Instance.OfflineRemoveFriend) {
                if (PlatformManager.Instance.OfflineRemoveFriendCache.Count > 0) {
                    Debug.Log(Time.time + ": Attempting Remove Friend");
                    _offlineUpdating = true;
                    RemoveFriend(PlatformManager.Instance.OfflineRemoveFriendCache[0]);
                } else {
                    PlatformManager.Instance.OfflineRemoveFriend = false;
                }
            } else if (PlatformManager.Instance.OfflineRanking) {
                if (PlatformManager.Instance.OfflineGamesCache.Count > 0) {
                    _offlineUpdating = true;
                    // Reuses OnRegisterSPGame. Because the result is already in the cache, the
                    // ranking check is skipped, so a replay does not count the win twice.
                    OnRegisterSPGame(PlatformManager.Instance.OfflineGamesCache[0]);
                } else {
                    PlatformManager.Instance.OfflineRanking = false;
                }
            } else if (PlatformManager.Instance.OfflineCreature) {
                if (!string.IsNullOrEmpty(PlatformManager.Instance.OfflineCreatureCache)) {
                    _offlineUpdating = true;
                    OfflineUpdateCreatureCreatorUnlockData(PlatformManager.Instance.OfflineCreatureCache);
                } else {
                    PlatformManager.Instance.OfflineCreature = false;
                }
            }
        }
        // Search retry, only while in the matchmaker and not yet in a room. The flag is cleared
        // first, so one timer expiry makes exactly one attempt.
        if (InMatchmaker && !IsInGame && _matchmadeSearching && Time.time >= _searchNextTime) {
            _matchmadeSearching = false;
            FindMatchmakingRoom();
        } else if (InMatchmaker && IsInGame && !HasMatchStarted && PlayersInRoom > 1 && Time.time >= TimeToStart) {
            TimeToStart = -1.0f;
            StartMatch();
        } else if (IsInGame && !HasActiveGame && HasMatchStarted && !HasGameStarted && _retryReload && Time.time >= _retryReloadTime + RETRY_RELOAD_TIME) {
            StartGameRequest();
        } else if (IsInGame && HasActiveGame && _retryReload && Time.time >= _retryReloadTime + RETRY_RELOAD_TIME) {
            RejoinGameRequest();
        } else if (IsInGame && HasMatchStarted && HasGameStarted && Evo.EvoManager.Instance.EvoAPI != null && Evo.EvoManager.Instance.EvoAPI.ActivePhase != Core.API.Phase.NotStarted && Evo.EvoManager.Instance.EvoAPI.ActivePhase != Core.API.Phase.GAME_START && _pendingLeft.Count > 0) {
            while (_pendingLeft.Count > 0) {
                for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++) {
                    if (_pendingLeft[0].Equals(Evo.EvoManager.Instance.EvoAPI.Players[i].PlayerName)) {
                        Evo.EvoManager.Instance.EvoAPI.OnDropPlayer(Evo.EvoManager.Instance.EvoAPI.Players[i]);
                    }
                }
                _pendingLeft.RemoveAt(0);
            }
        }
        // Counts down in unscaled time, so time scaling does not stretch the recharge display.
        if (_mpCurrency <= 0) {
            _mpTime -= Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Two-step shutdown that returns true only when the connections were closed. The first call
    /// while in a room starts LeaveMatch and returns false; calls after leaving but before
    /// OnLeftRoom clears _quitting also return false. A caller that needs the connections closed
    /// has to call again until it returns true.
    /// </summary>
    public bool DisconnectBackend() {
        if (IsInGame && !_quitting) {
            _quitting = true;
            LeaveMatch();
            return false;
        } else if (!IsInGame && _quitting) {
            return false;
        } else {
            if (PhotonNetwork.connected) {
                PhotonNetwork.Disconnect();
            }
            if (_chatClient != null) {
                _chatClient.Disconnect();
            }
        }
        return true;
    }

    /// <summary>
    /// Every success handler calls this. Online starts false, so the first success, and every
    /// success after a connection error, stamps _offlineUpdateTime so Update can begin replaying
    /// cached changes. Passing initial = true marks Online without starting replays.
    /// </summary>
    public void OnSuccessfulRequest(bool initial = false) {
        if (!Online && !initial) {
            _offlineUpdateTime = Time.time;
        }
        Online = true;
    }

    //callable properties

    // General
    public string MyPlayFabID { get { return _playFabID; } }
    /// <summary>
    /// Goes false only in ProcessError on connection-type errors, and true again on the next
    /// success.
    /// </summary>
    public bool Online { get; private set; }
    public bool IsLoggedIn { get; private set; }
    /// <summary>
    /// True when the app version matches neither CurrentVersion nor UpcomingVersion in title data;
    /// FindMatch, RejoinGame, ReconnectToMatch, SendPrivateGameInvite and JoinPrivateGame return at
    /// once while it is set.
    /// </summary>
    public bool OutOfDate { get; private set; }
    /// <summary>
    /// True while an unfinished game room is known, which sends ready clients down the rejoin path
    /// instead of a fresh start.
    /// </summary>
    public bool HasActiveGame { get; private set; }

    // Matchmaking
    public bool InMatchmaker { get; private set; }
    public bool InPrivateGame { get; private set; }
    public bool IsInGame { get; private set; }
    /// <summary>
    /// Time.time at which a matchmade room should start, or -1 once used.
    /// </summary>
    public float TimeToStart { get; private set; }
    public bool IsHost { get; private set; }
    /// <summary>
    /// Engine player index of the host, from the server's restart state or a drop that names a new
    /// host.
    /// </summary>
    public int HostIndex { get; private set; }
    /// <summary>
    /// StartMatch sets HasMatchStarted when it closes the room. HasGameStarted follows once the
    /// server's start or restart state is handed to the game controller.
    /// </summary>
    public bool HasMatchStarted { get; private set; }
    public bool HasGameStarted { get; private set; }

    public int Postcard { get; private set; }
    
    // Public Title Data
    public bool MatchmakerSimulPlay { get { return _matchmadeSimulPlay; } }
    public bool CampaignOnboarded { get { return _campaignOnboared; } }

    // Public Statistic Data
    public int StatElo { get { return _elo; } }
    public int StatRanking { get { return _ranking; } }
    public int StatPoints { get { return _points; } }
    public int StatGamesTotal { get { return _gamesTotal; } }
    public int StatGamesFinished { get { return _gamesFinished; } }
    public int StatWinsTotal { get { return _winsTotal; } }
    public int StatWinsSeason { get { return _winsSeason; } }
    public int StatWinStreak { get { return _winStreak; } }
    public int StatMPCurrency { get { return _mpCurrency; } }
    /// <summary>
    /// Seconds left on the currency timer.
    /// </summary>
    public float StatMPTime { get { return _mpTime; } }

    public int MaxRankingTotal { get { return _maxRankTotal; } }
    public int MaxRankingBeginner { get { return _maxRankBeginner; } }
    public int MaxRankingIntermediate { get { return _maxRankIntermediate; } }
    public int MaxRankingAdvanced { get { return _maxRankAdvanced; } }
    public int MaxRankingSingle { get { return _maxRankSingle; } }
    public int MaxRankingLose { get { return _maxRankLose; } }
    public int PointsToRank { get { return _pointsToRank; } }

    // Errors
    public bool HasError { get; private set; }
    public PlayFabErrorCode PlayFabErrorCode { get; private set; }
    public string ErrorMessage { get; private set; }
    public bool CreatureCreatorEnabled { get; private set; }

    // Creatures
    public CreatureCreatorDatabase CreatureCreatorDatabase { get { return _creatureCreatorDatabase; } }

    // Paywalls
    public string PaywallPrice { get { return _paywallPrice; } }
    public string PaywallRegular { get { return _paywallRegular; } }
    public string PaywallSale { get { return _paywallSale; } }
    public bool PaywallSaleActive { get { return _paywallSaleActive; } }

    // Custom Options
    public int OptionTurnTime { get { return _optionsTurnTime; } }
    public bool OptionsSimulPlay { get { return _optionsSimulPlay; } }
    public bool OptionsKSCards { get { return _optionsKSCards; } }
    public bool OptionsClimate { get { return _optionsClimate; } }
    public int OptionsBiome { get { return _optionsBiome; } }
    public int OptionsChallenge { get { return _optionsChallenge; } }
    public int TwoPlayerCards { get { return _twoPlayerCards; } }

    // Account
    public void RegisterUser(string name, string email, string password) {
        ClearPreviousError();

        // Registers with email and password only, with no separate username. Inputs are trimmed
        // and null becomes empty, and the Photon nickname takes the trimmed name before the call.
        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            RequireBothUsernameAndEmail = false,
            Password = password != null ? password.Trim() : string.Empty,
            Email = email != null ? email.Trim() : string.Empty,
            DisplayName = name != null ? name.Trim() : string.Empty,
        };
        PhotonNetwork.playerName = name != null ? name.Trim() : string.Empty;
        _emailUpdating = request.Email;
        PlayFabClientAPI.RegisterPlayFabUser(request, RegisterUserResponse, OnPlayFabError);
    }

    /// <summary>
    /// New accounts start locally at elo 1500. Registration does not request the combined info that
    /// LoginResponse reads, so title data is fetched separately before the Photon token.
    /// SetInitialData runs while IsLoggedIn is still false, so the avatar upload is only flagged
    /// for Update to send later.
    /// </summary>
    private void RegisterUserResponse(RegisterPlayFabUserResult result) {
        _playFabID = result.PlayFabId;
        _email = _emailUpdating;
        if (OnRegistered != null) {
            OnRegistered();
        }
        _elo = 1500;
        SetInitialData();
        GetTitleData();
        GetPhotonToken();
    }

    /// <summary>
    /// Email login; the response goes straight to LoginResponse and ends in OnLogin, not the silent
    /// callback.
    /// </summary>
    public void Login(string email, string password) {
        ClearPreviousError();

        LoginWithEmailAddressRequest request = new LoginWithEmailAddressRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            Email = email != null ? email.Trim() : string.Empty,
            Password = password != null ? password.Trim() : string.Empty,
            InfoRequestParameters = GetLoginRequestParams(),
        };

        _silentLogin = false;
        PlayFabClientAPI.LoginWithEmailAddress(request, LoginResponse, OnPlayFabError);
    }

    /// <summary>
    /// Steam, iOS and Android logins create an account if none exists and count as silent logins;
    /// their responses set the matching link flag when the account was just created.
    /// </summary>
    public void LoginWithSteam(string steamTicket) {
        ClearPreviousError();

        LoginWithSteamRequest request = new LoginWithSteamRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            SteamTicket = steamTicket,
            CreateAccount = true,
            InfoRequestParameters = GetLoginRequestParams(),
        };

        _silentLogin = true;
        PlayFabClientAPI.LoginWithSteam(request, LoginSteamResponse, OnPlayFabError);
    }

    public void LoginWithiOSDevice(string deviceID) {
        ClearPreviousError();

        LoginWithIOSDeviceIDRequest request = new LoginWithIOSDeviceIDRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            DeviceId = deviceID,
            DeviceModel = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem,
            CreateAccount = true,
            InfoRequestParameters = GetLoginRequestParams()
        };

        _silentLogin = true;
        PlayFabClientAPI.LoginWithIOSDeviceID(request, LoginiOSResponse, OnPlayFabError);
    }

    public void LoginWithAndroidDevice(string deviceID) {
        ClearPreviousError();

        LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            AndroidDeviceId = deviceID,
            AndroidDevice = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem,
            CreateAccount = true,
            InfoRequestParameters = GetLoginRequestParams()
        };

        _silentLogin = true;
        PlayFabClientAPI.LoginWithAndroidDeviceID(request, LoginAndroidResponse, OnPlayFabError);
    }

    /// <summary>
    /// Only starts a Facebook login when the SDK is ready and no Facebook session exists; the
    /// PlayFab call happens in OnFacebookLogin.
    /// </summary>
    public void LoginWithFacebook() {
        if (FB.IsInitialized) {
            if (!FB.IsLoggedIn) {
                FB.LogInWithReadPermissions(null, OnFacebookLogin);
            }
        }
    }

    /// <summary>
    /// Needs a current access token and no error text; otherwise only HasError is set, with no
    /// message.
    /// </summary>
    private void OnFacebookLogin(ILoginResult result) {
        if (AccessToken.CurrentAccessToken != null && (result == null || string.IsNullOrEmpty(result.Error))) {
            ClearPreviousError();

            LoginWithFacebookRequest request = new LoginWithFacebookRequest() {
                TitleId = PLAY_FAB_TITLE_ID,
                AccessToken = AccessToken.CurrentAccessToken.TokenString
            };

            _silentLogin = false;
            PlayFabClientAPI.LoginWithFacebook(request, LoginResponse, OnPlayFabError);
        } else {
            HasError = true;
        }
    }

    /// <summary>
    /// One combined request returns account info, user data, read-only data, currency, statistics,
    /// profile and the listed title keys, so LoginResponse can set everything up without more round
    /// trips. LoginResponse reads every key except CREATURE_ENABLED with the indexer, so title data
    /// must define them.
    /// </summary>
    private GetPlayerCombinedInfoRequestParams GetLoginRequestParams() {
        GetPlayerCombinedInfoRequestParams request = new GetPlayerCombinedInfoRequestParams {
            GetUserAccountInfo = true,
            GetUserData = true,
            GetUserReadOnlyData = true,
            GetUserVirtualCurrency = true,
            GetPlayerStatistics = true,
            GetPlayerProfile = true,
            ProfileConstraints = new PlayerProfileViewConstraints() {
                ShowDisplayName = true,
                ShowContactEmailAddresses = true,
                ShowLinkedAccounts = true,
            },
            GetTitleData = true,
            TitleDataKeys = new List<string> {
                CURRENT_VERSION,
                UPCOMING_VERSION,
                HEARTBEAT_INTERVAL,
                OFFLINE_TIME,
                LAST_CHALLENGE,
                WEEKLY_CHALLENGE,
                MATCHMADE_SIMUL_PLAY,
                MATCHMADE_MAX_HUMANS,
                MATCHMADE_ATTEMPT_TIME,
                MATCHMADE_EXPAND_TIME,
                MATCHMADE_FUZZY_TIME,
                MATCHMADE_TWO_TIME,
                MATCHMADE_THREE_TIME,
                MATCHMADE_FOUR_TIME,
                MATCHMADE_EMPTY_CHANCE,
                TWO_PLAYER_CARDS,
                MAX_RANKING_TOTAL,
                MAX_RANKING_BEGINNER,
                MAX_RANKING_INTERMEDIATE,
                MAX_RANKING_ADVANCED,
                MAX_RANKING_SINGLE,
                MAX_RANKING_LOSE,
                POINTS_TO_RANK,
                ANNOUNCEMENTS,
                CREATURE_ENABLED,
                PAYWALL_PRICE,
                PAYWALL_REGULAR,
                PAYWALL_SALE,
                PAYWALL_SALE_ACTIVE,
                POSTCARD
            }
        };
        return request;
    }

    /// <summary>
    /// A newly created Steam account is already linked to Steam; the iOS and Android responses
    /// below do the same for their device IDs.
    /// </summary>
    private void LoginSteamResponse(LoginResult result) {
        if (result.NewlyCreated) {
            _linkToSteam = true;
        }
        LoginResponse(result);
    }

    private void LoginiOSResponse(LoginResult result) {
        if (result.NewlyCreated) {
            _linkToIOS = true;
        }
        LoginResponse(result);
    }

    private void LoginAndroidResponse(LoginResult result) {
        if (result.NewlyCreated) {
            _linkToAndroid = true;
        }
        LoginResponse(result);
    }

    /// <summary>
    /// Central login handler, also reached from the Steam, device and Facebook paths. It applies
    /// title settings, announcements, statistics, currency, the version check, the weekly
    /// challenge, any unfinished room, avatar unlocks, creature data and the campaign flag, then
    /// loads or seeds user data and requests the Photon token.
    /// </summary>
    private void LoginResponse(LoginResult result) {
        _playFabID = result.PlayFabId;

        // Existing accounts restore their display name, the first contact email or else the
        // private login email, and the link flags from every linked account.
        if (!result.NewlyCreated && result.InfoResultPayload.PlayerProfile != null) {
            PhotonNetwork.playerName = result.InfoResultPayload.PlayerProfile.DisplayName;
            _email = result.InfoResultPayload.PlayerProfile.ContactEmailAddresses.Count > 0 ? result.InfoResultPayload.PlayerProfile.ContactEmailAddresses[0].EmailAddress : result.InfoResultPayload.AccountInfo.PrivateInfo.Email;

            for (int i = 0; i < result.InfoResultPayload.PlayerProfile.LinkedAccounts.Count; i++) {
                switch (result.InfoResultPayload.PlayerProfile.LinkedAccounts[i].Platform.Value) {
                    case LoginIdentityProvider.Steam:
                        _linkToSteam = true;
                        break;
                    case LoginIdentityProvider.IOSDevice:
                        _linkToIOS = true;
                        break;
                    case LoginIdentityProvider.AndroidDevice:
                        _linkToAndroid = true;
                        break;
                    case LoginIdentityProvider.Facebook:
                        _linkToFacebook = true;
                        _facebookName = result.InfoResultPayload.PlayerProfile.LinkedAccounts[i].Username;
                        break;
                }
            }
        }

        // Title values are strings. Booleans compare case-insensitively with "true", and MaxHumans
        // is clamped, so "6" becomes 4 and "1" becomes 2.
        _matchmadeSimulPlay = result.InfoResultPayload.TitleData[MATCHMADE_SIMUL_PLAY].ToLowerInvariant().Equals("true");
        _matchmadeMaxHumans = (byte) Mathf.Max(Mathf.Min(int.Parse(result.InfoResultPayload.TitleData[MATCHMADE_MAX_HUMANS]), MAXIMUM_PLAYERS), MINIMUM_PLAYERS);
        _twoPlayerCards = int.Parse(result.InfoResultPayload.TitleData[TWO_PLAYER_CARDS]);
        _maxRankTotal = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_TOTAL]);
        _maxRankSingle = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_SINGLE]);
        _maxRankBeginner = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_BEGINNER]);
        _maxRankIntermediate = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_INTERMEDIATE]);
        _maxRankAdvanced = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_ADVANCED]);
        _maxRankLose = int.Parse(result.InfoResultPayload.TitleData[MAX_RANKING_LOSE]);
        _pointsToRank = int.Parse(result.InfoResultPayload.TitleData[POINTS_TO_RANK]);
        _heartbeatInterval = float.Parse(result.InfoResultPayload.TitleData[HEARTBEAT_INTERVAL]);
        _offlineInterval = float.Parse(result.InfoResultPayload.TitleData[OFFLINE_TIME]);
        _searchAttemptTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_ATTEMPT_TIME]);
        _searchExpandTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_EXPAND_TIME]);
        _searchFuzzyTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_FUZZY_TIME]);
        _searchEmptyChance = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_EMPTY_CHANCE]);
        _joinTwoTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_TWO_TIME]);
        _joinThreeTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_THREE_TIME]);
        _joinFourTime = float.Parse(result.InfoResultPayload.TitleData[MATCHMADE_FOUR_TIME]);
        Postcard = int.Parse(result.InfoResultPayload.TitleData[POSTCARD]);
        _paywallPrice = result.InfoResultPayload.TitleData[PAYWALL_PRICE];
        _paywallRegular = result.InfoResultPayload.TitleData[PAYWALL_REGULAR];
        _paywallSale = result.InfoResultPayload.TitleData[PAYWALL_SALE];
        _paywallSaleActive = result.InfoResultPayload.TitleData[PAYWALL_SALE_ACTIVE].ToLowerInvariant().Equals("true");

        // Announcements are a JSON object whose "Items" array holds one news item per entry; the
        // list is rebuilt on every login or title refresh.
        JsonObject announcementSnippet = (JsonObject)PlayFab.Json.PlayFabSimpleJson.DeserializeObject(result.InfoResultPayload.TitleData[ANNOUNCEMENTS]);
        object announcementResults;
        announcementSnippet.TryGetValue("Items", out announcementResults);
        JsonArray announcementArray = announcementResults as JsonArray;

        _newsItems.Clear();
        for (int i = 0; i < announcementArray.Count; i++) {
            _newsItems.Add(JsonUtility.FromJson<PlayFabNewsItem>(announcementArray[i].ToString()));
        }

        // Ranking and points are also written to the offline caches, so ShouldSaveRankingResults
        // can work from them while offline; a ranking update also recomputes the bucket.
        for (int i = 0; i < result.InfoResultPayload.PlayerStatistics.Count; i++) {
            if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_ELO)) {
                _elo = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_RANKING)) {
                _ranking = result.InfoResultPayload.PlayerStatistics[i].Value;
                _eloBucket = ConvertEloToBucket();
                PlatformManager.Instance.OfflineRankingCache = _ranking;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_POINTS)) {
                _points = result.InfoResultPayload.PlayerStatistics[i].Value;
                PlatformManager.Instance.OfflinePointsCache = _points;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_GAMES_TOTAL)) {
                _gamesTotal = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_GAMES_FINISHED)) {
                _gamesFinished = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_WINS_SEASON)) {
                _winsSeason = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_WINS_TOTAL)) {
                _winsTotal = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_WIN_STREAK)) {
                _winStreak = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_PLAYER_AVATAR)) {
                _playerAvatar = result.InfoResultPayload.PlayerStatistics[i].Value;
            } else if (result.InfoResultPayload.PlayerStatistics[i].StatisticName.Equals(STAT_PLAYER_COLOR)) {
                _playerColor = result.InfoResultPayload.PlayerStatistics[i].Value;
            }
        }

        // With a positive balance the timer shows a full day; at zero or less it takes the
        // server's seconds until recharge, which Update then counts down.
        if (result.InfoResultPayload.UserVirtualCurrency.ContainsKey(EVENT_DATA_PRIVATE)) {
            _mpCurrency = result.InfoResultPayload.UserVirtualCurrency[EVENT_DATA_PRIVATE];
            _mpTime = _mpCurrency <= 0 ? result.InfoResultPayload.UserVirtualCurrencyRechargeTimes[EVENT_DATA_PRIVATE].SecondsToRecharge : FULL_DAY;
        }

        // OutOfDate blocks matchmaking and private games until the app matches a listed version.
        OutOfDate = !(Application.version.Equals(result.InfoResultPayload.TitleData[CURRENT_VERSION]) || Application.version.Equals(result.InfoResultPayload.TitleData[UPCOMING_VERSION]));

        if (OnWeeklyChallengeUpdated != null) {
            OnWeeklyChallengeUpdated(DateTime.Parse(result.InfoResultPayload.TitleData[LAST_CHALLENGE]), JsonUtility.FromJson<Core.API.ChallengeState>(result.InfoResultPayload.TitleData[WEEKLY_CHALLENGE]));
        }

        // A MATCHMADE entry names the room of a game that has not finished; GetPhotonTokenResponse
        // turns it into HasActiveGame.
        if (result.InfoResultPayload.UserReadOnlyData.ContainsKey(MATCHMADE)) {
            _reloadingRoom = result.InfoResultPayload.UserReadOnlyData[MATCHMADE].Value;
        }

        // Creatures, but inefficient
        for (int i = 0; i < TOTAL_AVATARS; i++) {
            // Keys are zero-padded below 10, so index 7 reads species_avatar_07 and index 12 reads
            // species_avatar_12. A "true" value unlocks that avatar locally if it is still locked;
            // nothing is locked here.
            if (result.InfoResultPayload.UserReadOnlyData.ContainsKey(SPECIES_AVATAR + (i < 10 ? "0" : string.Empty) + i)) {
                if (result.InfoResultPayload.UserReadOnlyData[SPECIES_AVATAR + (i < 10 ? "0" : string.Empty) + i].Value.ToLowerInvariant().Equals("true") &&
                    !PlatformManager.Instance.IsAvatarUnlocked(i)) {
                    PlatformManager.Instance.UnlockAvatar(i);
                }
            }
        }

        // The creature creator counts as enabled unless title data defines the key with a value
        // other than "true".
        CreatureCreatorEnabled = !result.InfoResultPayload.TitleData.ContainsKey(CREATURE_ENABLED) || result.InfoResultPayload.TitleData[CREATURE_ENABLED].ToLowerInvariant().Equals("true");

        // A pending offline creature upload wins over the server copy, so unlocks made offline are
        // kept. IsLoggedIn only turns true in GetPhotonTokenResponse, so
        // UpdateCreatureCreatorUnlockData here stores the JSON in the offline cache for Update to
        // send; this also happens when the server has no copy.
        if (PlatformManager.Instance.OfflineCreature && !string.IsNullOrEmpty(PlatformManager.Instance.OfflineCreatureCache)) {
            UpdateCreatureCreatorUnlockData();
        } else if (result.InfoResultPayload.UserReadOnlyData.ContainsKey(CREATURE_DATA)) {
            _creatureCreatorDatabase = JsonUtility.FromJson<CreatureCreatorDatabase>(result.InfoResultPayload.UserReadOnlyData[CREATURE_DATA].Value);
        } else {
            UpdateCreatureCreatorUnlockData();
        }

        // Campaign
        if (result.InfoResultPayload.UserReadOnlyData.ContainsKey(CAMPAIGN_ONBOARDED)) {
            // The server value overrides the cached flag and is written back to the cache for
            // offline starts.
            _campaignOnboared = result.InfoResultPayload.UserReadOnlyData[CAMPAIGN_ONBOARDED].Value.ToLowerInvariant().Equals("true");
            PlatformManager.Instance.OfflineCampaignCache = _campaignOnboared;
        }

        // New accounts get initial avatar data. Existing accounts pass their user data through
        // GetPlayerDataResponse as if just fetched, so the same parsing and OnRetrievedUserData
        // path runs.
        if (result.NewlyCreated) {
            SetInitialData();
        } else {
            GetUserDataResult userData = new GetUserDataResult() {
                DataVersion = result.InfoResultPayload.UserDataVersion,
                Data = result.InfoResultPayload.UserData,
            };
            GetPlayerDataResponse(userData);
        }

        // Push registration and the Photon token request run last, after all login state is set.
        CheckPushStatus();
        GetPhotonToken();
    }

    //technically, we've logged in at this point, but most things in Photon require the auth token first
    private void GetPhotonToken() {
        GetPhotonAuthenticationTokenRequest request = new GetPhotonAuthenticationTokenRequest() {
            PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
        };
        PlayFabClientAPI.GetPhotonAuthenticationToken(request, GetPhotonTokenResponse, OnPlayFabError);
    }

    private void GetPhotonTokenResponse(GetPhotonAuthenticationTokenResult result) {
        //now we've got all of the data we need to truly login (but no Photon network activity yet)
        IsLoggedIn = true;
        // Resets every match flag to the lobby state. An unfinished room from login makes
        // HasActiveGame true, so the next match connection rejoins it instead of searching.
        HasActiveGame = !string.IsNullOrEmpty(_reloadingRoom);
        IsInGame = false;
        IsHost = false;
        HostIndex = 0;
        InMatchmaker = false;
        InPrivateGame = false;
        _hadMatchStart = false;
        HasMatchStarted = false;
        HasGameStarted = false;
        _photonToken = result.PhotonCustomAuthenticationToken;
        // A new chat client is built with every token; Update connects it once the player is in a
        // room.
        _chatClient = new ChatClient(this, ConnectionProtocol.Udp);
        _chatClient.ChatRegion = "US";

        // Photon and chat both use custom authentication with the PlayFab ID and the token, so
        // both must be set after the token is stored. The immediate heartbeat loads stats,
        // invitations, mailbox and friends.
        SetPhotonAuthValues();
        SetChatAuthValues();
        OnHeartbeat();

        //this is here because some of the login responses are silent
        if (_silentLogin) {
            if (OnLoginSilent != null) {
                OnLoginSilent();
            }
        } else {
            if (OnLogin != null) {
                OnLogin();
            }
        }
    }

    /// <summary>
    /// ConnectUsingSettings picks these values up from PhotonNetwork.AuthValues, so this must run
    /// before any connect.
    /// </summary>
    private void SetPhotonAuthValues() {
        AuthenticationValues authValue = new AuthenticationValues {
            AuthType = CustomAuthenticationType.Custom
        };
        authValue.AddAuthParameter("username", _playFabID);
        authValue.AddAuthParameter("token", _photonToken);
        PhotonNetwork.AuthValues = authValue;
    }

    /// <summary>
    /// Chat UserId is the PlayFab ID, which is what OnGetMessages receives as sender names and
    /// checks against the mute list.
    /// </summary>
    private void SetChatAuthValues() {
        ExitGames.Client.Photon.Chat.AuthenticationValues authValue = new ExitGames.Client.Photon.Chat.AuthenticationValues {
            AuthType = ExitGames.Client.Photon.Chat.CustomAuthenticationType.Custom
        };
        authValue.AddAuthParameter("username", _playFabID);
        authValue.AddAuthParameter("token", _photonToken);
        authValue.UserId = _playFabID;
        _chatClient.AuthValues = authValue;
    }

    /// <summary>
    /// Registers the Firebase token with PlayFab for Android push once a token has been received;
    /// it runs at login and again whenever Firebase delivers a token.
    /// </summary>
    private void CheckPushStatus() {
        if (!string.IsNullOrEmpty(_deviceToken)) {
            AndroidDevicePushNotificationRegistrationRequest request = new AndroidDevicePushNotificationRegistrationRequest {
                DeviceToken = _deviceToken
            };
            PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request, PushRegisterResult, OnPlayFabError);
        }
    }

    private void PushRegisterResult(AndroidDevicePushNotificationRegistrationResult result) {
        Debug.Log("PlayFab: Push Registration Successful");
    }

    /// <summary>
    /// Clears social state and account links, then starts DisconnectBackend; statistics and title
    /// values keep their last values.
    /// </summary>
    public void Logout() {
        IsLoggedIn = false;
        _linkToSteam = _linkToIOS = _linkToAndroid = _linkToFacebook = false;
        _friends.Clear();
        _mailbox = new PlayFabMailboxes();
        _inboxes.Clear();
        _muteList.Clear();
        _currentInbox = null;
        DisconnectBackend();
    }

    // Connection
    public bool IsConnected { get { return PhotonNetwork.connected; } }
    
    /// <summary>
    /// Logs an analytics event and connects only when not already connected. Passing the app
    /// version as the game version makes Photon keep clients of different versions apart.
    /// </summary>
    public void ConnectToPhoton() {
        if (!PhotonNetwork.connected) {
            _eventData.Clear();
            _eventData.Add("version", Application.version);
            _eventData.Add("os", SystemInfo.operatingSystem);
            EvoAnalytics.LogCustomEvent("mmEntered", _eventData);
            // The outcome arrives in OnConnectedToMaster or OnFailedToConnectToPhoton.
            PhotonNetwork.ConnectUsingSettings(Application.version);
        }
    }

    /// <summary>
    /// Adds email and password login to the current account, with the PlayFab ID as username;
    /// ContactEmail only changes once the response arrives.
    /// </summary>
    public void AddCredentials(string email, string password) {
        ClearPreviousError();

        AddUsernamePasswordRequest request = new AddUsernamePasswordRequest() {
            Username = _playFabID,
            Password = password != null ? password.Trim() : string.Empty,
            Email = email != null ? email.Trim() : string.Empty
        };

        _emailUpdating = request.Email;
        _passwordUpdating = request.Password;
        PlayFabClientAPI.AddUsernamePassword(request, AddCredentialsResponse, OnPlayFabError);
    }

    /// <summary>
    /// Commits the pending email and clears the held password.
    /// </summary>
    private void AddCredentialsResponse(AddUsernamePasswordResult result) {
        OnSuccessfulRequest();
        _email = _emailUpdating;
        _passwordUpdating = string.Empty;

        if (OnCredentialsGiven != null) {
            OnCredentialsGiven();
        }
    }

    /// <summary>
    /// Link and unlink calls below share one shape: clear the error, send the request, and on
    /// success mark Online, flip the matching flag and raise OnLinkedAccount or OnUnlinkedAccount.
    /// Failures only go through OnPlayFabError.
    /// </summary>
    public bool HasLinkToSteam { get { return _linkToSteam; } }

    public void LinkSteamAccount(string steamTicket) {
        ClearPreviousError();

        LinkSteamAccountRequest request = new LinkSteamAccountRequest() {
            SteamTicket = steamTicket
        };
        PlayFabClientAPI.LinkSteamAccount(request, LinkSteamAccountResponse, OnPlayFabError);
    }

    private void LinkSteamAccountResponse(LinkSteamAccountResult result) {
        OnSuccessfulRequest();
        _linkToSteam = true;

        if (OnLinkedAccount != null) {
            OnLinkedAccount();
        }
    }

    public void UnlinkSteamAccount() {
        ClearPreviousError();

        PlayFabClientAPI.UnlinkSteamAccount(new UnlinkSteamAccountRequest(), UnlinkSteamAccountResponse, OnPlayFabError);
    }

    private void UnlinkSteamAccountResponse(UnlinkSteamAccountResult result) {
        OnSuccessfulRequest();
        _linkToSteam = false;

        if (OnUnlinkedAccount != null) {
            OnUnlinkedAccount();
        }
    }

    public bool HasLinkToIOS { get { return _linkToIOS; } }

    public void LinkiOSDeviceID(string deviceID) {
        ClearPreviousError();

        LinkIOSDeviceIDRequest request = new LinkIOSDeviceIDRequest() {
            DeviceId = deviceID,
            DeviceModel = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem
        };
        PlayFabClientAPI.LinkIOSDeviceID(request, LinkiOSDeviceIDResponse, OnPlayFabError);
    }

    private void LinkiOSDeviceIDResponse(LinkIOSDeviceIDResult result) {
        OnSuccessfulRequest();
        _linkToIOS = true;

        if (OnLinkedAccount != null) {
            OnLinkedAccount();
        }
    }

    public void UnlinkiOSDeviceID() {
        ClearPreviousError();

        PlayFabClientAPI.UnlinkIOSDeviceID(new UnlinkIOSDeviceIDRequest(), UnlinkiOSDeviceIDResponse, OnPlayFabError);
    }

    private void UnlinkiOSDeviceIDResponse(UnlinkIOSDeviceIDResult result) {
        OnSuccessfulRequest();
        _linkToIOS = false;

        if (OnUnlinkedAccount != null) {
            OnUnlinkedAccount();
        }
    }

    public bool HasLinkToAndroid { get { return _linkToAndroid; } }

    public void LinkAndroidDeviceID(string deviceID) {
        ClearPreviousError();

        LinkAndroidDeviceIDRequest request = new LinkAndroidDeviceIDRequest() {
            AndroidDeviceId = deviceID,
            AndroidDevice = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem
        };
        PlayFabClientAPI.LinkAndroidDeviceID(request, LinkAndroidDeviceIDResponse, OnPlayFabError);
    }

    private void LinkAndroidDeviceIDResponse(LinkAndroidDeviceIDResult result) {
        OnSuccessfulRequest();
        _linkToAndroid = true;

        if (OnLinkedAccount != null) {
            OnLinkedAccount();
        }
    }

    public void UnlinkAndroidDeviceID() {
        ClearPreviousError();

        PlayFabClientAPI.UnlinkAndroidDeviceID(new UnlinkAndroidDeviceIDRequest(), UnlinkAndroidDeviceIDResponse, OnPlayFabError);
    }

    private void UnlinkAndroidDeviceIDResponse(UnlinkAndroidDeviceIDResult result) {
        OnSuccessfulRequest();
        _linkToAndroid = false;

        if (OnUnlinkedAccount != null) {
            OnUnlinkedAccount();
        }
    }

    public bool HasLinkToFacebook { get { return _linkToFacebook; } }
    public string FacebookName { get { return _facebookName; } }

    /// <summary>
    /// Uses the existing Facebook session if there is one, else logs in first and links from
    /// OnFacebookLink; an uninitialized SDK only sets HasError.
    /// </summary>
    public void LinkFacebook() {
        if (FB.IsInitialized) {
            if (FB.IsLoggedIn) {
                LinkFacebookRequest();
            } else {
                FB.LogInWithReadPermissions(null, OnFacebookLink);
            }
        } else {
            HasError = true;
        }
    }

    /// <summary>
    /// Same check as OnFacebookLogin: a token must exist and the login must not report an error.
    /// </summary>
    private void OnFacebookLink(ILoginResult result) {
        if (AccessToken.CurrentAccessToken != null && (result == null || string.IsNullOrEmpty(result.Error))) {
            LinkFacebookRequest();
        } else {
            HasError = true;
        }
    }

    private void LinkFacebookRequest() {
        ClearPreviousError();

        LinkFacebookAccountRequest request = new LinkFacebookAccountRequest() {
            AccessToken = AccessToken.CurrentAccessToken.TokenString
        };
        PlayFabClientAPI.LinkFacebookAccount(request, LinkFacebookResponse, OnPlayFabError);
    }

    private void LinkFacebookResponse(LinkFacebookAccountResult result) {
        OnSuccessfulRequest();
        _linkToFacebook = true;

        if (OnLinkedAccount != null) {
            OnLinkedAccount();
        }
    }

    /// <summary>
    /// Unlinking sends the request directly and does not clear the previous error first.
    /// </summary>
    public void UnlinkFacebook() {
        PlayFabClientAPI.UnlinkFacebookAccount(new UnlinkFacebookAccountRequest(), UnlinkFacebookResponse, OnPlayFabError);
    }

    private void UnlinkFacebookResponse(UnlinkFacebookAccountResult result) {
        OnSuccessfulRequest();
        _linkToFacebook = false;

        if (OnUnlinkedAccount != null) {
            OnUnlinkedAccount();
        }
    }

    // Contact Information
    public string ContactEmail { get { return _email; } }

    /// <summary>
    /// When not logged in or offline, the address goes to the offline cache instead of the server;
    /// connection-type errors do the same in UpdateEmailError, so Update retries it later.
    /// </summary>
    public void UpdateEmail(string email) {
        ClearPreviousError();

        _emailUpdating = email != null ? email.Trim() : string.Empty;
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineEmail = true;
            PlatformManager.Instance.OfflineEmailCache = _emailUpdating;
            return;
        }

        AddOrUpdateContactEmailRequest request = new AddOrUpdateContactEmailRequest() {
            EmailAddress = _emailUpdating
        };
        PlayFabClientAPI.AddOrUpdateContactEmail(request, UpdateEmailResponse, UpdateEmailError);
    }

    /// <summary>
    /// Commits the address and, if this was an offline replay, clears the flag and restarts the
    /// replay timer.
    /// </summary>
    private void UpdateEmailResponse(AddOrUpdateContactEmailResult result) {
        OnSuccessfulRequest();
        _email = _emailUpdating;

        if (PlatformManager.Instance.OfflineEmail) {
            PlatformManager.Instance.OfflineEmail = false;
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;
        }

        if (OnUserInformationUpdated != null) {
            OnUserInformationUpdated();
        }
    }

    /// <summary>
    /// Only connection-type failures requeue the address; other errors are just reported.
    /// </summary>
    public void UpdateEmailError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineEmail = true;
                PlatformManager.Instance.OfflineEmailCache = _emailUpdating;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Sends recovery to the stored contact email; the overload trims and treats null as empty.
    /// </summary>
    public void SendAccountRecoveryEmail() {
        SendAccountRecoveryEmail(_email);
    }

    public void SendAccountRecoveryEmail(string email) {
        ClearPreviousError();

        SendAccountRecoveryEmailRequest request = new SendAccountRecoveryEmailRequest() {
            TitleId = PLAY_FAB_TITLE_ID,
            Email = email != null ? email.Trim() : string.Empty
        };
        PlayFabClientAPI.SendAccountRecoveryEmail(request, SendAccountRecoveryResponse, OnPlayFabError);
    }

    private void SendAccountRecoveryResponse(SendAccountRecoveryEmailResult result) {
        OnSuccessfulRequest();

        if (OnEmailRecoverySent != null) {
            OnEmailRecoverySent();
        }
    }

    /// <summary>
    /// Calls the heartbeat script with the app version. When an inbox is open, its partner is
    /// added, so the reply also carries that conversation.
    /// </summary>
    private void OnHeartbeat() {
        _heartbeatTime = Time.time;

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = STAT_HEARTBEAT,
            FunctionParameter = new {
                version = Application.version,
            }
        };

        // _currentInbox is set by GetInbox and cleared only by Logout.
        if(_currentInbox != null) {
            request.FunctionParameter = new {
                version = Application.version,
                player = _currentInbox
            };
        }
        
        PlayFabClientAPI.ExecuteCloudScript(request, HeartbeatResponse, OnPlayFabError);
    }

    /// <summary>
    /// Reads the script result: stats, invitations, declined invitations, the mailbox summary, the
    /// open inbox and the mute list, then refreshes the friend list. A script error is only logged;
    /// the result fields are still read afterwards.
    /// </summary>
    public void HeartbeatResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        // The result must hold "stats", "invitations", "declined", "mailbox", "inbox" and "mute",
        // since each is read without a presence check.
        JsonObject data = (JsonObject)result.FunctionResult;
        object statsObj;
        data.TryGetValue("stats", out statsObj);
        PlayFabHeartbeatStats stats = JsonUtility.FromJson<PlayFabHeartbeatStats>(statsObj.ToString());

        _elo = stats.Elo;
        _ranking = stats.Ranking;
        _points = stats.Points;
        _winsTotal = stats.WinsTotal;
        _winStreak = stats.WinStreak;

        // If currency is back while the timer has run out, the timer restarts at a full day; a
        // running timer is left alone.
        _mpCurrency = stats.Games;
        if(_mpCurrency > 0 && _mpTime <= 0) {
            _mpTime = 1 * 24 * 60 * 60;
        }

        _eloBucket = ConvertEloToBucket();
        PlatformManager.Instance.OfflineRankingCache = _ranking;
        PlatformManager.Instance.OfflinePointsCache = _points;
            
        // Invitations and declined lists are fully replaced on every heartbeat.
        object invitationObj;
        data.TryGetValue("invitations", out invitationObj);
        JsonArray invitationsArray = invitationObj as JsonArray;

        _invitations.Clear();
        for (int i = 0; i < invitationsArray.Count; i++) {
            _invitations.Add(JsonUtility.FromJson<PlayFabInvitation>(invitationsArray[i].ToString()));
        }

        object declinedObj;
        data.TryGetValue("declined", out declinedObj);
        JsonArray declinedArray = declinedObj as JsonArray;

        _declinedInvitations.Clear();
        for (int i = 0; i < declinedArray.Count; i++) {
            Debug.LogWarning(declinedArray[i].ToString() + " Declined Invitation");
            _declinedInvitations.Add(declinedArray[i].ToString());
        }

        // Receivers are merged by sender: a known sender gets name, avatar, color, unread count,
        // last message and time refreshed, and a new sender is appended. SortTime is set only when
        // the time text parses.
        object mailboxObj;
        data.TryGetValue("mailbox", out mailboxObj);
        JsonObject mailboxes = mailboxObj as JsonObject;
        mailboxes.TryGetValue("Unread", out mailboxObj);
        _mailbox.Unread = int.Parse(mailboxObj.ToString());
        object mailboxesObj;
        mailboxes.TryGetValue("Receivers", out mailboxesObj);
        JsonArray mailboxesArray = mailboxesObj as JsonArray;
        bool foundMessage = false;
        for (int i = 0; i < mailboxesArray.Count; i++) {
            foundMessage = false;
            PlayFabMailbox message = JsonUtility.FromJson<PlayFabMailbox>(mailboxesArray[i].ToString());
            for (int j = 0; j < _mailbox.Receivers.Count; j++) {
                if (_mailbox.Receivers[j].Sender.Equals(message.Sender)) {
                    _mailbox.Receivers[j].DisplayName = message.DisplayName;
                    _mailbox.Receivers[j].PlayerAvatar = message.PlayerAvatar;
                    _mailbox.Receivers[j].PlayerColor = message.PlayerColor;                        
                    _mailbox.Receivers[j].Unread = message.Unread;      
                    _mailbox.Receivers[j].Message = message.Message;
                    _mailbox.Receivers[j].Time = message.Time;
                    DateTime time;
                    if(DateTime.TryParse(_mailbox.Receivers[j].Time, out time)) {
                        _mailbox.Receivers[j].SortTime = time;
                    }
                    foundMessage = true;
                }
            }
            if (!foundMessage) {
                _mailbox.Receivers.Add(message);
                DateTime time;
                if (DateTime.TryParse(message.Time, out time)) {
                    message.SortTime = time;
                }
            }
        }
   
        object inboxObj;
        data.TryGetValue("inbox", out inboxObj);
        JsonArray inboxArray = inboxObj as JsonArray;
        // An empty array leaves the cached messages as they were; a non-empty one replaces the
        // open conversation's list.
        if (inboxArray.Count > 0) {
            _inboxes[_currentInbox].Clear();
            for (int i = 0; i < inboxArray.Count; i++) {
                _inboxes[_currentInbox].Add(JsonUtility.FromJson<PlayFabMessage>(inboxArray[i].ToString()));
            }
        }

        object muteObj;
        data.TryGetValue("mute", out muteObj);
        JsonArray muteArray = muteObj as JsonArray;
        // Likewise, an empty mute array keeps the current list.
        if (muteArray.Count > 0) {
            _muteList.Clear();
            for (int i = 0; i < muteArray.Count; i++) {
                _muteList.Add(muteArray[i].ToString());
            }
        }

        // Also resets _heartbeatTime when the friend list arrives.
        GetFriendList();
    }

    /// <summary>
    /// Uploads a finished single-player result. A new result is sent only if
    /// ShouldSaveRankingResults accepts it, and that check also advances the local ranking; results
    /// already in the offline cache skip the check, so a replay does not count twice.
    /// </summary>
    public void OnRegisterSPGame(GameResultState resultState) {
        if (!PlatformManager.Instance.OfflineGamesCache.Contains(resultState) && !ShouldSaveRankingResults(resultState)) {
            return;
        }

        // Remembered so the response and error handlers know which cached result this request is
        // about.
        _pendingSPGame = resultState;

        // Offline, the result is cached once and the ranking flag set, so Update replays it later.
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            if (!PlatformManager.Instance.OfflineGamesCache.Contains(_pendingSPGame)) {
                PlatformManager.Instance.OfflineGamesCache.Add(_pendingSPGame);
            }
            PlatformManager.Instance.OfflineRanking = true;
            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "registerSPGame",
            FunctionParameter = new {
                version = Application.version,
                count = resultState.PlayerCount,
                pscore = resultState.PlayerScore,
                ptrait = resultState.PlayerTrait,
                ppop = resultState.PlayerPop,
                d1 = resultState.AIOneDifficulty,
                s1 = resultState.AIOneScore,
                t1 = resultState.AIOneTrait,
                p1 = resultState.AIOnePop,
                d2 = resultState.AITwoDifficulty,
                s2 = resultState.AITwoScore,
                t2 = resultState.AITwoTrait,
                p2 = resultState.AITwoPop,
                d3 = resultState.AIThreeDifficulty,
                s3 = resultState.AIThreeScore,
                t3 = resultState.AIThreeTrait,
                p3 = resultState.AIThreePop
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, OnRegisterSPGameResponse, OnRegisterSPGameError);
    }

    /// <summary>
    /// During an offline replay the sent result is removed from the cache by identity, and the flag
    /// stays set while others remain. Once nothing is pending, statistics are fetched from the
    /// server.
    /// </summary>
    public void OnRegisterSPGameResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        if (PlatformManager.Instance.OfflineRanking) {
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;

            int index = PlatformManager.Instance.OfflineGamesCache.IndexOf(_pendingSPGame);
            if (index >= 0) {
                PlatformManager.Instance.OfflineGamesCache.RemoveAt(index);
            }
            PlatformManager.Instance.OfflineRanking = PlatformManager.Instance.OfflineGamesCache.Count > 0;
        }
        // Fetching statistics only after the queue is empty keeps a later replay from being
        // overwritten by server values that do not yet include it.
        if (!PlatformManager.Instance.OfflineRanking) {
            UpdateStatistics();
        }
    }

    /// <summary>
    /// Connection-type failures put the result in the cache once and set the ranking flag.
    /// </summary>
    public void OnRegisterSPGameError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                if (!PlatformManager.Instance.OfflineGamesCache.Contains(_pendingSPGame)) {
                    PlatformManager.Instance.OfflineGamesCache.Add(_pendingSPGame);
                }
                PlatformManager.Instance.OfflineRanking = true;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Decides whether a single-player result counts toward ranking and, if so, applies the point
    /// gain to the local ranking and its caches. Lower rankings are better.
    /// </summary>
    private bool ShouldSaveRankingResults(GameResultState result) {
        // With no ranking loaded, the cached ranking and points stand in, so this also works
        // offline.
        if (_ranking == 0) {
            _ranking = PlatformManager.Instance.OfflineRankingCache;
            _points = PlatformManager.Instance.OfflinePointsCache;
            _eloBucket = ConvertEloToBucket();
        }
        // At or below _maxRankSingle, single-player games no longer count; with the default 13, a
        // player ranked 13 gets false.
        if (_ranking <= _maxRankSingle) {
            return false;
        }

        // Expert always counts, and weaker AIs count only while the ranking is above their
        // threshold. With defaults 15, 17 and 19, ranking 18 allows Expert, Advanced and
        // Intermediate, and ranking 20 adds Beginner.
        List<string> difficulties = new List<string> {
            Core.API.AIDifficulty.Expert.ToString()
        };

        bool gameIsValid = true;
        if (_ranking > _maxRankAdvanced) {
            difficulties.Add(Core.API.AIDifficulty.Advanced.ToString());
        }
        if (_ranking > _maxRankIntermediate) {
            difficulties.Add(Core.API.AIDifficulty.Intermediate.ToString());
        }
        if (_ranking > _maxRankBeginner) {
            difficulties.Add(Core.API.AIDifficulty.Beginner.ToString());
        }

        // Every AI seat in play must use an allowed difficulty; PlayerCount includes the human, so
        // 3 means two AIs are checked.
        if (result.PlayerCount > 1) {
            gameIsValid = difficulties.Contains(result.AIOneDifficulty);
            if (gameIsValid && result.PlayerCount > 2) {
                gameIsValid = difficulties.Contains(result.AITwoDifficulty);
                if (gameIsValid && result.PlayerCount > 3) {
                    gameIsValid = difficulties.Contains(result.AIThreeDifficulty);
                }
            }
        }

        // The player must beat every AI: a higher score wins, a tied score falls back to traits,
        // then to population, and a full tie fails. A one-player game passes both checks.
        if (gameIsValid && result.PlayerCount > 1) {
            gameIsValid = result.PlayerScore > result.AIOneScore || (result.PlayerScore == result.AIOneScore && result.PlayerTrait > result.AIOneTrait) || (result.PlayerScore == result.AIOneScore && result.PlayerTrait == result.AIOneTrait && result.PlayerPop > result.AIOnePop);
            if (gameIsValid && result.PlayerCount > 2) {
                gameIsValid = result.PlayerScore > result.AITwoScore || (result.PlayerScore == result.AITwoScore && result.PlayerTrait > result.AITwoTrait) || (result.PlayerScore == result.AITwoScore && result.PlayerTrait == result.AITwoTrait && result.PlayerPop > result.AITwoPop);
                if (gameIsValid && result.PlayerCount > 3) {
                    gameIsValid = result.PlayerScore > result.AIThreeScore || (result.PlayerScore == result.AIThreeScore && result.PlayerTrait > result.AIThreeTrait) || (result.PlayerScore == result.AIThreeScore && result.PlayerTrait == result.AIThreeTrait && result.PlayerPop > result.AIThreePop);
                }
            }
        }

        // Each valid win adds one point. At _maxRankTotal, two points already move up one rank.
        // Otherwise each _pointsToRank points buy one rank, stopping at _maxRankSingle. With
        // ranking 16, 3 points and _pointsToRank 4, the win makes 4 points, then ranking 15 with 0
        // points.
        if (gameIsValid) {
            _points++;
            if (_ranking == _maxRankTotal && _points >= 2) {
                _ranking--;
                _points = 0;
                _eloBucket = ConvertEloToBucket();
            } else {
                while (_points >= _pointsToRank) {
                    if (_ranking > _maxRankSingle) {
                        _ranking--;
                        _points -= _pointsToRank;
                        _eloBucket = ConvertEloToBucket();
                    } else {
                        _ranking = _maxRankSingle;
                        _points = 0;
                        _eloBucket = ConvertEloToBucket();
                    }
                }
            }

            PlatformManager.Instance.OfflineRankingCache = _ranking;
            PlatformManager.Instance.OfflinePointsCache = _points;
        }
       
        return gameIsValid;
    }

    /// <summary>
    /// Sends the cached JSON exactly as stored; used by Update's replay so the uploaded data is
    /// what was cached.
    /// </summary>
    private void OfflineUpdateCreatureCreatorUnlockData(string json) {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "updateCreatureUnlockData",
            FunctionParameter = new {
                version = Application.version,
                json = json
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, OnUpdateCreatureCreatorUnlockDataResponse, UpdateCreatureError);
    }

    /// <summary>
    /// Serializes the current database. When not logged in or offline, the JSON goes to the offline
    /// cache instead, so Update uploads it later.
    /// </summary>
    public void UpdateCreatureCreatorUnlockData() {
        if (_creatureCreatorDatabase == null) {
            return;
        }

        string json = JsonUtility.ToJson(_creatureCreatorDatabase);
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineCreature = true;
            PlatformManager.Instance.OfflineCreatureCache = json;
            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "updateCreatureUnlockData",
            FunctionParameter = new {
                version = Application.version,
                json = json
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, OnUpdateCreatureCreatorUnlockDataResponse, UpdateCreatureError);
    }

    /// <summary>
    /// A success clears a pending offline upload and restarts the replay timer.
    /// </summary>
    public void OnUpdateCreatureCreatorUnlockDataResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (PlatformManager.Instance.OfflineCreature) {
            PlatformManager.Instance.OfflineCreature = false;
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;
        }
    }

    /// <summary>
    /// Connection-type failures store a fresh serialization of the current database, not the JSON
    /// that was sent.
    /// </summary>
    public void UpdateCreatureError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineCreature = true;
                PlatformManager.Instance.OfflineCreatureCache = JsonUtility.ToJson(_creatureCreatorDatabase);
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Trims the name and removes matched markup characters, then caches it offline or sends it.
    /// Unlike the other updates, the error state is cleared only when the request is actually sent.
    /// </summary>
    public void UpdateDisplayName(string displayName) {
        _displayNameUpdating = displayName != null ? displayName.Trim() : string.Empty;
        _displayNameUpdating = Regex.Replace(_displayNameUpdating, @"<*?>", string.Empty);
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineDisplayName = true;
            PlatformManager.Instance.OfflineDisplayNameCache = _displayNameUpdating;
            return;
        }

        ClearPreviousError();

        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest() {
            DisplayName = _displayNameUpdating
        };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, UpdateDisplayNameResponse, UpdateDisplayNameError);
    }

    /// <summary>
    /// The Photon nickname follows the name PlayFab accepted.
    /// </summary>
    private void UpdateDisplayNameResponse(UpdateUserTitleDisplayNameResult nameResult) {
        OnSuccessfulRequest();
        PhotonNetwork.playerName = nameResult.DisplayName;

        if (PlatformManager.Instance.OfflineDisplayName) {
            PlatformManager.Instance.OfflineDisplayName = false;
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;
        }

        if (OnUserInformationUpdated != null) {
            OnUserInformationUpdated();
        }
    }

    /// <summary>
    /// During an offline replay, NameNotAvailable rewrites the cached name with a numbered '#'
    /// suffix and waits before retrying, and InvalidPlayerName drops the replay. Connection errors
    /// always keep the name queued. Outside a replay, the first two cases only report the error.
    /// </summary>
    public void UpdateDisplayNameError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.NameNotAvailable:
                if (PlatformManager.Instance.OfflineDisplayName) {
                    int number = _displayNameUpdating.LastIndexOf("#", StringComparison.OrdinalIgnoreCase);
                    if (number > 0) {
                        int count;
                        if (int.TryParse(_displayNameUpdating.Substring(number + 1), out count)) {
                            PlatformManager.Instance.OfflineDisplayNameCache = _displayNameUpdating.Substring(0, number - 1) + "#" + (count + 1);
                        } else {
                            PlatformManager.Instance.OfflineDisplayNameCache = _displayNameUpdating.Substring(0, number - 1) + "#1";
                        }
                    } else {
                        PlatformManager.Instance.OfflineDisplayNameCache = _displayNameUpdating + "#1";
                    }
                    _offlineUpdating = false;
                    _offlineUpdateTime = Time.time;
                }
                break;
            case PlayFabErrorCode.InvalidPlayerName:
                if (PlatformManager.Instance.OfflineDisplayName) {
                    PlatformManager.Instance.OfflineDisplayName = false;
                    _offlineUpdating = false;
                    _offlineUpdateTime = Time.time;
                }
                break;
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineDisplayName = true;
                PlatformManager.Instance.OfflineDisplayNameCache = _displayNameUpdating;
                break;
        }
        ProcessError(error);
    }

    // Title Data

    // User Data
    public void RequestPlayerData(uint version) {
        ClearPreviousError();

        // Passes the caller's known version so the server can skip sending unchanged data.
        GetUserDataRequest request = new GetUserDataRequest() {
            IfChangedFromDataVersion = version
        };
        PlayFabClientAPI.GetUserData(request, GetPlayerDataResponse, OnPlayFabError);
    }

    /// <summary>
    /// Copies every key into a plain dictionary for listeners and parses the known profile and
    /// custom-game keys into fields; those numeric keys must hold integers.
    /// </summary>
    public void GetPlayerDataResponse(GetUserDataResult requestedData) {
        OnSuccessfulRequest();
        Dictionary<string, string> data = new Dictionary<string, string>();
        foreach (KeyValuePair<string, UserDataRecord> pair in requestedData.Data) {
            data.Add(pair.Key, pair.Value.Value);
            if (pair.Key.Equals(PROFILE_PICTURE)) {
                _playerAvatar = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(PROFILE_COLOR)) {
                _playerColor = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(SELECTED_AVATAR)) {
                _speciesAvatar = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(SELECTED_AVATAR_COLOR)) {
                _speciesColor = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(CUSTOM_TURN_TIME)) {
                _optionsTurnTime = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(CUSTOM_SIMUL_PLAY)) {
                _optionsSimulPlay = pair.Value.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_KS_CARDS)) {
                _optionsKSCards = pair.Value.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_CLIMATE)) {
                _optionsClimate = pair.Value.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_BIOME)) {
                _optionsBiome = int.Parse(pair.Value.Value);
            } else if (pair.Key.Equals(CUSTOM_CHALLENGE)) {
                _optionsChallenge = int.Parse(pair.Value.Value);
            }
        }

        if (OnRetrievedUserData != null) {
            OnRetrievedUserData(requestedData.DataVersion, data);
        }
    }

    /// <summary>
    /// Seeds a new account by pushing the current avatar choices.
    /// </summary>
    public void SetInitialData() {
        ClearPreviousError();
        UpdateAvatarData();
    }

    /// <summary>
    /// Sends the given pairs and applies custom-game keys to local fields right away, before the
    /// server confirms.
    /// </summary>
    public void UpdatePlayerData(Dictionary<string, string> updateData) {
        ClearPreviousError();

        UpdateUserDataRequest request = new UpdateUserDataRequest() {
            Data = new Dictionary<string, string>()
        };

        foreach (KeyValuePair<string, string> pair in updateData) {
            request.Data.Add(pair.Key, pair.Value);
            if (pair.Key.Equals(CUSTOM_TURN_TIME)) {
                _optionsTurnTime = int.Parse(pair.Value);
            } else if (pair.Key.Equals(CUSTOM_SIMUL_PLAY)) {
                _optionsSimulPlay = pair.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_KS_CARDS)) {
                _optionsKSCards = pair.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_CLIMATE)) {
                _optionsClimate = pair.Value.ToLowerInvariant().Equals("true");
            } else if (pair.Key.Equals(CUSTOM_BIOME)) {
                _optionsBiome = int.Parse(pair.Value);
            } else if (pair.Key.Equals(CUSTOM_CHALLENGE)) {
                _optionsChallenge = int.Parse(pair.Value);
            }
        }

        PlayFabClientAPI.UpdateUserData(request, UpdatePlayerDataResponse, OnPlayFabError);
    }

    /// <summary>
    /// Passes the new data version to listeners.
    /// </summary>
    private void UpdatePlayerDataResponse(UpdateUserDataResult updateData) {
        OnSuccessfulRequest();

        if (OnUserDataUploaded != null) {
            OnUserDataUploaded(updateData.DataVersion);
        }
    }

    /// <summary>
    /// Offline, only the flag is set, with no snapshot; the replay sends the data below, read from
    /// PlatformManager at send time.
    /// </summary>
    public void UpdateCampaignProgress() {
        ClearPreviousError();

        _foundPlayer = null;
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineCamapign = true;
            return;
        }

        // Always the full campaign snapshot from PlatformManager.
        UpdateUserDataRequest request = new UpdateUserDataRequest() {
            Data = new Dictionary<string, string>() {
                { CAMPAIGN_NORMAL_PROGRESS, PlatformManager.Instance.TutorialProgress.ToString() },
                { CAMPAIGN_NORMAL_CACHED, PlatformManager.Instance.TutorialProgressCached.ToString() },
                { CAMPAIGN_NORMAL_DONE, PlatformManager.Instance.CampaignCompleted.ToString() },
                { CAMPAIGN_HARD_ENABLED, PlatformManager.Instance.SequenceHardMode.ToString() },
                { CAMPAIGN_HARD_PROGRESS, PlatformManager.Instance.CampaignHardProgress.ToString() },
                { CAMPAIGN_HARD_CACHED, PlatformManager.Instance.CampaignProgressCached.ToString() },
                { CAMPAIGN_HARD_DONE, PlatformManager.Instance.HardCampaignCompleted.ToString() }
            }
        };
        PlayFabClientAPI.UpdateUserData(request, UpdateCampaignProgressResponse, UpdateCampaignProgressError);
    }

    /// <summary>
    /// Clears a pending offline campaign flag and restarts the replay timer.
    /// </summary>
    private void UpdateCampaignProgressResponse(UpdateUserDataResult updateData) {
        OnSuccessfulRequest();

        if (PlatformManager.Instance.OfflineCamapign) {
            PlatformManager.Instance.OfflineCamapign = false;
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;
        }

        if (OnUserDataUploaded != null) {
            OnUserDataUploaded(updateData.DataVersion);
        }
    }

    /// <summary>
    /// Connection-type failures leave the campaign flagged for Update to resend.
    /// </summary>
    public void UpdateCampaignProgressError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineCamapign = true;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Like the campaign, only a flag is cached offline, and the avatar values are read from
    /// PlatformManager when the request is sent.
    /// </summary>
    public void UpdateAvatarData() {
        ClearPreviousError();

        _foundPlayer = null;
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineAvatar = true;
            return;
        }

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "updateAvatar",
            FunctionParameter = new {
                version = Application.version,
                selected = PlatformManager.Instance.SelectedAvatar,
                color = PlatformManager.Instance.SelectedAvatarColor,
                player = PlatformManager.Instance.ProfilePicture,
                playerColor = PlatformManager.Instance.ProfileColor
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, AvatarDataResponse, UpdateAvatarError);
    }

    /// <summary>
    /// A script error leaves the offline flag set, so a replay is retried on a later pass.
    /// </summary>
    public void AvatarDataResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        } else if (PlatformManager.Instance.OfflineAvatar) {
            PlatformManager.Instance.OfflineAvatar = false;
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;
        }
    }

    public void UpdateAvatarError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineAvatar = true;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Fetches the same title keys as the login request; used after registration, which has no
    /// combined login info.
    /// </summary>
    private void GetTitleData() {
        GetTitleDataRequest request = new GetTitleDataRequest {
            Keys = new List<string> {
                CURRENT_VERSION,
                UPCOMING_VERSION,
                HEARTBEAT_INTERVAL,
                OFFLINE_TIME,
                LAST_CHALLENGE,
                WEEKLY_CHALLENGE,
                MATCHMADE_SIMUL_PLAY,
                MATCHMADE_MAX_HUMANS,
                MATCHMADE_ATTEMPT_TIME,
                MATCHMADE_EXPAND_TIME,
                MATCHMADE_FUZZY_TIME,
                MATCHMADE_TWO_TIME,
                MATCHMADE_THREE_TIME,
                MATCHMADE_FOUR_TIME,
                MATCHMADE_EMPTY_CHANCE,
                TWO_PLAYER_CARDS,
                MAX_RANKING_TOTAL,
                MAX_RANKING_BEGINNER,
                MAX_RANKING_INTERMEDIATE,
                MAX_RANKING_ADVANCED,
                MAX_RANKING_SINGLE,
                MAX_RANKING_LOSE,
                POINTS_TO_RANK,
                ANNOUNCEMENTS,
                CREATURE_ENABLED,
                PAYWALL_PRICE,
                PAYWALL_REGULAR,
                PAYWALL_SALE,
                PAYWALL_SALE_ACTIVE,
                POSTCARD
            }
        };
        PlayFabClientAPI.GetTitleData(request, GetTitleDataResponse, OnPlayFabError);
    }

    /// <summary>
    /// Applies the same title fields as LoginResponse, with no statistics or user data. Every key
    /// except CREATURE_ENABLED is read with the indexer.
    /// </summary>
    private void GetTitleDataResponse(GetTitleDataResult result) {
        OnSuccessfulRequest();

        _matchmadeSimulPlay = result.Data[MATCHMADE_SIMUL_PLAY].ToLowerInvariant().Equals("true");
        _matchmadeMaxHumans = (byte) Mathf.Max(Mathf.Min(int.Parse(result.Data[MATCHMADE_MAX_HUMANS]), MAXIMUM_PLAYERS), MINIMUM_PLAYERS);
        _twoPlayerCards = int.Parse(result.Data[TWO_PLAYER_CARDS]);
        _maxRankTotal = int.Parse(result.Data[MAX_RANKING_TOTAL]);
        _maxRankSingle = int.Parse(result.Data[MAX_RANKING_SINGLE]);
        _maxRankBeginner = int.Parse(result.Data[MAX_RANKING_BEGINNER]);
        _maxRankIntermediate = int.Parse(result.Data[MAX_RANKING_INTERMEDIATE]);
        _maxRankAdvanced = int.Parse(result.Data[MAX_RANKING_ADVANCED]);
        _maxRankLose = int.Parse(result.Data[MAX_RANKING_LOSE]);
        _pointsToRank = int.Parse(result.Data[POINTS_TO_RANK]);
        _heartbeatInterval = float.Parse(result.Data[HEARTBEAT_INTERVAL]);
        _offlineInterval = float.Parse(result.Data[OFFLINE_TIME]);
        _searchAttemptTime = float.Parse(result.Data[MATCHMADE_ATTEMPT_TIME]);
        _searchExpandTime = float.Parse(result.Data[MATCHMADE_EXPAND_TIME]);
        _searchFuzzyTime = float.Parse(result.Data[MATCHMADE_FUZZY_TIME]);
        _searchEmptyChance = float.Parse(result.Data[MATCHMADE_EMPTY_CHANCE]);
        _joinTwoTime = float.Parse(result.Data[MATCHMADE_TWO_TIME]);
        _joinThreeTime = float.Parse(result.Data[MATCHMADE_THREE_TIME]);
        _joinFourTime = float.Parse(result.Data[MATCHMADE_FOUR_TIME]);
        Postcard = int.Parse(result.Data[POSTCARD]);

        _paywallPrice = result.Data[PAYWALL_PRICE];
        _paywallRegular = result.Data[PAYWALL_REGULAR];
        _paywallSale = result.Data[PAYWALL_SALE];
        _paywallSaleActive = result.Data[PAYWALL_SALE_ACTIVE].ToLowerInvariant().Equals("true");

        JsonObject announcementSnippet = (JsonObject)PlayFab.Json.PlayFabSimpleJson.DeserializeObject(result.Data[ANNOUNCEMENTS]);
        object announcementResults;
        announcementSnippet.TryGetValue("Items", out announcementResults);
        JsonArray announcementArray = announcementResults as JsonArray;

        _newsItems.Clear();
        for (int i = 0; i < announcementArray.Count; i++) {
            _newsItems.Add(JsonUtility.FromJson<PlayFabNewsItem>(announcementArray[i].ToString()));
        }

        // Re-evaluates the version check with the fetched values.
        OutOfDate = !(Application.version.Equals(result.Data[CURRENT_VERSION]) || Application.version.Equals(result.Data[UPCOMING_VERSION]));
        CreatureCreatorEnabled = !result.Data.ContainsKey(CREATURE_ENABLED) || result.Data[CREATURE_ENABLED].ToLowerInvariant().Equals("true");
        if (OnWeeklyChallengeUpdated != null) {
            OnWeeklyChallengeUpdated(DateTime.Parse(result.Data[LAST_CHALLENGE]), JsonUtility.FromJson<Core.API.ChallengeState>(result.Data[WEEKLY_CHALLENGE]));
        }
    }

    // PlayFab Accounts  
    private void CheckMatchmakerStatusRequest() {
        PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest() { Keys = { MATCHMADE } }, CheckMatchmakerStatusResult, OnPlayFabError);
    }

    private void CheckMatchmakerStatusResult(GetUserDataResult result) {
        OnSuccessfulRequest();
    }

    /// <summary>
    /// Publishes profile picture, color and selected species avatar as Photon player properties.
    /// EnterGame and OnPhotonPlayerConnected cast the first two back to int for every player, so
    /// they must be set before joining a room.
    /// </summary>
    private void SetAvatarsToPhoton(int playerIndex, int colorIndex, int speciesIndex) {
        Hashtable avatars = new Hashtable {
            { PROFILE_PICTURE, playerIndex },
            { PROFILE_COLOR, colorIndex },
            { SELECTED_AVATAR, speciesIndex }
        };
        PhotonNetwork.player.SetCustomProperties(avatars);
    }

    // Friends
    public void GetPlayerData(string playFabId) {
        ClearPreviousError();
        _foundPlayer = null;

        // Looks up one player's public data through a script; FoundPlayer stays null until the
        // answer arrives.
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "getPlayerData",
            FunctionParameter = new {
                version = Application.version,
                id = playFabId
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, PlayerDataResponse, OnPlayFabError);
    }

    /// <summary>
    /// Script errors are logged, and the "player" entry is still read and parsed into FoundPlayer.
    /// </summary>
    public void PlayerDataResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        JsonObject data = (JsonObject)result.FunctionResult;
        object playerData;
        data.TryGetValue("player", out playerData);
        _foundPlayer = JsonUtility.FromJson<PlayFabFriend>(playerData.ToString());
    }

    /// <summary>
    /// Fetches the listed statistics; used after single-player uploads and when leaving the
    /// matchmaker.
    /// </summary>
    private void UpdateStatistics() {
        ClearPreviousError();

        GetPlayerStatisticsRequest request = new GetPlayerStatisticsRequest() {
            StatisticNames = new List<string> {
                STAT_ELO,
                STAT_POINTS,
                STAT_RANKING,
                STAT_GAMES_TOTAL,
                STAT_WINS_TOTAL,
                STAT_WINS_SEASON,
                STAT_WIN_STREAK
            }
        };
        PlayFabClientAPI.GetPlayerStatistics(request, UpdateStatisticsResponse, OnPlayFabError);
    }

    /// <summary>
    /// Ranking and points also refresh the bucket and the offline caches, as at login.
    /// </summary>
    private void UpdateStatisticsResponse(GetPlayerStatisticsResult result) {
        OnSuccessfulRequest();

        for (int i = 0; i < result.Statistics.Count; i++) {
            if (result.Statistics[i].StatisticName.Equals(STAT_ELO)) {
                _elo = result.Statistics[i].Value;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_RANKING)) {
                _ranking = result.Statistics[i].Value;
                _eloBucket = ConvertEloToBucket();
                PlatformManager.Instance.OfflineRankingCache = _ranking;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_POINTS)) {
                _points = result.Statistics[i].Value;
                PlatformManager.Instance.OfflinePointsCache = _points;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_GAMES_TOTAL)) {
                _gamesTotal = result.Statistics[i].Value;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_GAMES_FINISHED)) {
                _gamesFinished = result.Statistics[i].Value;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_WINS_SEASON)) {
                _winsSeason = result.Statistics[i].Value;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_WINS_TOTAL)) {
                _winsTotal = result.Statistics[i].Value;
            } else if (result.Statistics[i].StatisticName.Equals(STAT_WIN_STREAK)) {
                _winStreak = result.Statistics[i].Value;
            }   
        }
    }

    /// <summary>
    /// Offline, the ID is appended to the add-friend cache. Online, the ID is remembered for the
    /// response and error handlers.
    /// </summary>
    public void AddFriend(string playFabID) {
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineAddFriendCache.Add(playFabID);
            PlatformManager.Instance.OfflineAddFriend = true;
            return;
        }

        _pendingPlayFabID = playFabID;
        AddFriendRequest request = new AddFriendRequest() {
            FriendPlayFabId = playFabID
        };
        PlayFabClientAPI.AddFriend(request, AddFriendResponse, AddFriendError);
    }

    /// <summary>
    /// A replay success removes the sent ID from the cache and keeps the flag set while others
    /// remain. The friend list only changes if FoundPlayer holds looked-up data.
    /// </summary>
    private void AddFriendResponse(AddFriendResult result) {
        OnSuccessfulRequest();
        if (PlatformManager.Instance.OfflineAddFriend) {
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;

            int index = PlatformManager.Instance.OfflineAddFriendCache.IndexOf(_pendingPlayFabID);
            if (index >= 0) {
                PlatformManager.Instance.OfflineAddFriendCache.RemoveAt(index);
            }
            PlatformManager.Instance.OfflineAddFriend = PlatformManager.Instance.OfflineAddFriendCache.Count > 0;
        }
        if (_foundPlayer == null) {
            return;
        }

        // The new friend is inserted before the first entry with the same Online and Busy flags
        // and a later name (ignoring case), or before an entry of lower status: an online,
        // not-busy newcomer goes before any offline or busy entry, and an online busy newcomer
        // goes before any offline entry. Otherwise it is appended.
        bool friendAdded = false;
        for (var j = 0; j < _friends.Count; j++) {
            if (_friends[j].Online == _foundPlayer.Online && _friends[j].Busy == _foundPlayer.Busy && string.Compare(_friends[j].DisplayName, _foundPlayer.DisplayName, StringComparison.OrdinalIgnoreCase) > 0 ||
                ((!_friends[j].Online || _friends[j].Busy) && (_foundPlayer.Online && !_foundPlayer.Busy)) || (!_friends[j].Online && _foundPlayer.Online && _foundPlayer.Busy)) {
                _friends.Insert(j, _foundPlayer);
                friendAdded = true;
                break;
            }
        }

        if (!friendAdded) {
            _friends.Add(_foundPlayer);
        }

        // A matching mailbox entry takes the friend's name, avatar and color and is unmuted.
        for (var j = 0; j < _mailbox.Receivers.Count; j++) {
            if (_mailbox.Receivers[j].Sender.Equals(_foundPlayer.PlayFabID)) {
                _mailbox.Receivers[j].DisplayName = _foundPlayer.DisplayName;
                _mailbox.Receivers[j].PlayerAvatar = _foundPlayer.PlayerAvatar;
                _mailbox.Receivers[j].PlayerColor = _foundPlayer.PlayerColor;  
                _mailbox.Receivers[j].Mute = false;
                friendAdded = true;
                break;
            }
        }
    }

    /// <summary>
    /// Connection-type failures append the pending ID to the cache.
    /// </summary>
    public void AddFriendError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineAddFriendCache.Add(_pendingPlayFabID);
                PlatformManager.Instance.OfflineAddFriend = true;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Offline, the ID is queued in the remove-friend cache; online, it is remembered for the
    /// handlers.
    /// </summary>
    public void RemoveFriend(string playFabID) {
        if (!IsLoggedIn || !Online) {
            _offlineUpdating = false;
            PlatformManager.Instance.OfflineRemoveFriendCache.Add(playFabID);
            PlatformManager.Instance.OfflineRemoveFriend = true;
            return;
        }

        _pendingPlayFabID = playFabID;
        RemoveFriendRequest request = new RemoveFriendRequest() {
            FriendPlayFabId = playFabID
        };
        PlayFabClientAPI.RemoveFriend(request, RemoveFriendResponse, RemoveFriendError);
    }

    private void RemoveFriendResponse(RemoveFriendResult result) {
        OnSuccessfulRequest();

        for (var i = 0; i < _friends.Count; i++) {
            // The removed ID is read from the request echoed in the result.
            if (_friends[i].PlayFabID.Equals((result.Request as RemoveFriendRequest).FriendPlayFabId)) {
                _friends.RemoveAt(i);
                break;
            }
        }

        // A replay success removes the sent ID from the cache, keeping the flag while entries
        // remain.
        if (PlatformManager.Instance.OfflineRemoveFriend) {
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;

            int index = PlatformManager.Instance.OfflineRemoveFriendCache.IndexOf(_pendingPlayFabID);
            if (index >= 0) {
                PlatformManager.Instance.OfflineRemoveFriendCache.RemoveAt(index);
            }
            PlatformManager.Instance.OfflineRemoveFriend = PlatformManager.Instance.OfflineRemoveFriendCache.Count > 0;
        }
    }

    /// <summary>
    /// Connection-type failures append the pending ID to the remove cache.
    /// </summary>
    public void RemoveFriendError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineRemoveFriendCache.Add(_pendingPlayFabID);
                PlatformManager.Instance.OfflineRemoveFriend = true;
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Searches by email when the text matches the email pattern and by title display name
    /// otherwise, then fetches the match's public data through GetPlayerData, so the result ends up
    /// in FoundPlayer.
    /// </summary>
    public void FindFriend(string searchName) {
        ClearPreviousError();
        _foundPlayer = null;

        GetAccountInfoRequest request = new GetAccountInfoRequest();
        // The pattern is tested on the untrimmed text, and only the value sent is trimmed.
        Regex regex = new Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
        if (regex.IsMatch(searchName)) {
            request.Email = searchName != null ? searchName.Trim() : string.Empty;
        } else {
            request.TitleDisplayName = searchName != null ? searchName.Trim() : string.Empty;
        }
        PlayFabClientAPI.GetAccountInfo(request, FindFriendResponse, OnPlayFabError);
    }

    /// <summary>
    /// Chains to GetPlayerData so the found player gets the same public fields as other lookups.
    /// </summary>
    private void FindFriendResponse(GetAccountInfoResult result) {
        GetPlayerData(result.AccountInfo.PlayFabId);
    }

    /// <summary>
    /// Requests friends with display name and statistics; their statistics carry the values parsed
    /// below.
    /// </summary>
    public void GetFriendList() {
        ClearPreviousError();

        GetFriendsListRequest request = new GetFriendsListRequest() {
            ProfileConstraints = new PlayerProfileViewConstraints() {
                ShowLocations = true,
                ShowDisplayName = true,
                ShowStatistics = true
            }
        };
        PlayFabClientAPI.GetFriendsList(request, GetFriendListResponse, OnPlayFabError);
    }

    /// <summary>
    /// Rebuilds the friend list from scratch, skipping friends without a display name, and gives
    /// each friend a mailbox entry.
    /// </summary>
    public void GetFriendListResponse(GetFriendsListResult result) {
        OnSuccessfulRequest();

        _friends.Clear();
        for (var i = 0; i < result.Friends.Count; i++) {
            if (string.IsNullOrEmpty(result.Friends[i].Profile.DisplayName)) {
                continue;
            }
            PlayFabFriend friend = new PlayFabFriend {
                PlayFabID = result.Friends[i].FriendPlayFabId,
                DisplayName = result.Friends[i].Profile.DisplayName,
            };
            // Statistic names map to friend fields; a busy value above zero marks the friend busy.
            for (var j = 0; j < result.Friends[i].Profile.Statistics.Count; j++) {
                if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_ELO)) {
                    friend.Elo = result.Friends[i].Profile.Statistics[j].Value;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_RANKING)) {
                    friend.Ranking = result.Friends[i].Profile.Statistics[j].Value;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_WINS_TOTAL)) {
                    friend.Wins = result.Friends[i].Profile.Statistics[j].Value;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_PLAYER_AVATAR)) {
                    friend.PlayerAvatar = result.Friends[i].Profile.Statistics[j].Value;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_PLAYER_COLOR)) {
                    friend.PlayerColor = result.Friends[i].Profile.Statistics[j].Value;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_BUSY)) {
                    friend.Busy = result.Friends[i].Profile.Statistics[j].Value > 0;
                } else if (result.Friends[i].Profile.Statistics[j].Name.Equals(STAT_HEARTBEAT)) {
                    // The heartbeat statistic holds the last digit of the year followed by month,
                    // day, hour and minute. The first three digits of the current year are put in
                    // front and "00" seconds at the end, then parsed as UTC. The friend counts as
                    // online if that time is in the past and less than _offlineInterval seconds
                    // ago.
                    DateTime lastOnline;
                    if (DateTime.TryParseExact(DateTime.Now.Year.ToString().Substring(0, 3) + result.Friends[i].Profile.Statistics[j].Value + "00", "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.AssumeUniversal, out lastOnline)) {
                        friend.Online = DateTime.Now > lastOnline && (DateTime.Now - lastOnline).TotalSeconds < _offlineInterval;
                    }
                }
            }
            // A missing or zero ranking shows as 24.
            if (friend.Ranking <= 0) {
                friend.Ranking = 24;
            }
            
            // Same ordered insertion as AddFriendResponse, so the list stays grouped by status and
            // sorted by name within a group.
            bool friendAdded = false;
            for (var j = 0; j < _friends.Count; j++) {
                if (_friends[j].Online == friend.Online && _friends[j].Busy == friend.Busy && string.Compare(_friends[j].DisplayName, friend.DisplayName, StringComparison.OrdinalIgnoreCase) > 0 ||
                    ((!_friends[j].Online || _friends[j].Busy) && (friend.Online && !friend.Busy)) || (!_friends[j].Online && friend.Online && friend.Busy)) {
                    _friends.Insert(j, friend);
                    friendAdded = true;
                    break;
                }
            }
            if (!friendAdded) {
                _friends.Add(friend);
            }

            friendAdded = false;
            for (var j = 0; j < _mailbox.Receivers.Count; j++) {
                if (_mailbox.Receivers[j].Sender.Equals(friend.PlayFabID)) {
                    _mailbox.Receivers[j].DisplayName = friend.DisplayName;
                    _mailbox.Receivers[j].PlayerAvatar = friend.PlayerAvatar;
                    _mailbox.Receivers[j].PlayerColor = friend.PlayerColor;
                    _mailbox.Receivers[j].Mute = false;
                    friendAdded = true;
                    break;
                }
            }
            // A friend without a conversation gets a new mailbox entry, muted if the mute list has
            // them, sorted as of now.
            if (!friendAdded) {
                _mailbox.Receivers.Add(new PlayFabMailbox { Sender = friend.PlayFabID, DisplayName = friend.DisplayName, PlayerAvatar = friend.PlayerAvatar, PlayerColor = friend.PlayerColor, Mute = _muteList.Contains(friend.PlayFabID), SortTime = DateTime.Now });
            }
        }
        // Counts as a heartbeat, so the next one is timed from when the friend list arrived.
        _heartbeatTime = Time.time;
    }

    /// <summary>
    /// Applies the mute locally first, in the list and the mailbox entry, then sends it. Offline,
    /// only mutes are queued; an unmute goes to the request either way.
    /// </summary>
    public void MutePlayer(string playFabId, bool mute) {
        ClearPreviousError();
        _foundPlayer = null;

        // Duplicates are never added, and an unmute also drops the ID from the offline mute cache.
        if (mute && !_muteList.Contains(playFabId)) {
            _muteList.Add(playFabId);
        } else if (!mute && _muteList.Contains(playFabId)) {
            _muteList.Remove(playFabId);
            PlatformManager.Instance.OfflineMuteCache.Remove(playFabId);
        }

        for (var j = 0; j < _mailbox.Receivers.Count; j++) {
            if (_mailbox.Receivers[j].Sender.Equals(playFabId)) {
                _mailbox.Receivers[j].Mute = mute;
                break;
            }
        }

        // An unmute while offline falls through to the request below.
        if (!IsLoggedIn || !Online) {
            if (mute) {
                _offlineUpdating = false;
                PlatformManager.Instance.OfflineMuteCache.Add(playFabId);
                PlatformManager.Instance.OfflineMute = true;
                return;
            }
        }

        _pendingPlayFabID = playFabId;
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "mutePlayer",
            FunctionParameter = new {
                version = Application.version,
                mute = mute,
                id = playFabId
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, MutePlayerResult, MutePlayerError);
    }

    /// <summary>
    /// A replay success removes the sent ID from the mute cache; a script error leaves it queued.
    /// </summary>
    public void MutePlayerResult(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        } else if (PlatformManager.Instance.OfflineMute) {
            _offlineUpdating = false;
            _offlineUpdateTime = Time.time;

            int index = PlatformManager.Instance.OfflineMuteCache.IndexOf(_pendingPlayFabID);
            if (index >= 0) {
                PlatformManager.Instance.OfflineMuteCache.RemoveAt(index);
            }
            PlatformManager.Instance.OfflineMute = PlatformManager.Instance.OfflineMuteCache.Count > 0;
        }
    }

    /// <summary>
    /// Requeues only if the player is still muted locally, so a failed unmute is not turned into a
    /// queued mute.
    /// </summary>
    public void MutePlayerError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                _offlineUpdating = false;
                if (_muteList.Contains(_pendingPlayFabID)) {
                    PlatformManager.Instance.OfflineMuteCache.Add(_pendingPlayFabID);
                    PlatformManager.Instance.OfflineMute = true;
                }
                break;
        }
        ProcessError(error);
    }

    /// <summary>
    /// Fetches one conversation; the response is keyed by the "sender" value the script returns.
    /// </summary>
    public void GetMessages(string playFabId) {
        ClearPreviousError();

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "getInbox",
            FunctionParameter = new {
                version = Application.version,
                sender = playFabId
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, GetMessagesResponse, OnPlayFabError);
    }

    /// <summary>
    /// Creates the sender's inbox on first use and replaces it when messages come back. Then that
    /// sender's unread count is subtracted from the mailbox total and zeroed, marking the
    /// conversation read.
    /// </summary>
    public void GetMessagesResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        JsonObject data = (JsonObject)result.FunctionResult;
        object senderObj;
        data.TryGetValue("sender", out senderObj);
        string sender = senderObj.ToString();
        if (!_inboxes.ContainsKey(sender)) {
            _inboxes.Add(sender, new List<PlayFabMessage>());
        }
        
        object inboxObj;
        data.TryGetValue("inbox", out inboxObj);
        JsonArray inboxArray = inboxObj as JsonArray;
        if (inboxArray.Count > 0) {
            _inboxes[sender].Clear();
            for (int i = 0; i < inboxArray.Count; i++) {
                _inboxes[sender].Add(JsonUtility.FromJson<PlayFabMessage>(inboxArray[i].ToString()));
            }
        }

        // For example, a total of 5 with 2 from this sender leaves 3.
        for(var j = 0; j < _mailbox.Receivers.Count; j++) {
            if (_mailbox.Receivers[j].Sender.Equals(sender)) {
                _mailbox.Unread -= _mailbox.Receivers[j].Unread;
                _mailbox.Receivers[j].Unread = 0;
            }
        }
    }

    /// <summary>
    /// Sends through a script; the sent text is not added locally, so it appears after the next
    /// heartbeat or GetMessages for that conversation.
    /// </summary>
    public void SendPrivateMessage(string playFabID, string message) {
        ClearPreviousError();

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "sendPrivateMessage",
            FunctionParameter = new {
                version = Application.version,
                target = playFabID,
                text = message
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, SendMessagesResponse, OnPlayFabError);
    }

    /// <summary>
    /// Only logs script errors; nothing local changes.
    /// </summary>
    public void SendMessagesResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }
    }
    
    /// <summary>
    /// Null until a GetPlayerData answer arrives; several requests reset it to null when they
    /// start.
    /// </summary>
    public PlayFabFriend FoundPlayer { get { return _foundPlayer; } }
    public List<PlayFabFriend> Friends { get { return _friends; } }
    /// <summary>
    /// Null while matchmaking or in a private game, so no invitation is offered then.
    /// </summary>
    public PlayFabInvitation CurrentInvitation { get { return !InMatchmaker && !InPrivateGame && _invitations.Count > 0 ? _invitations[0] : null; } }
    public PlayFabInvitation AcceptedInvitation { get { return _acceptedInvitation; } }
    public List<string> DeclinedInvitations { get { return _declinedInvitations; } }
    public PlayFabMailboxes Mailbox { get { return _mailbox; } }
    public List<string> MuteList { get { return _muteList; } }
    public List<PlayFabNewsItem> NewsItems { get { return _newsItems; } }

    /// <summary>
    /// Returns the live list for that partner, creating it if needed, and marks that conversation
    /// as open so heartbeats refresh it.
    /// </summary>
    public List<PlayFabMessage> GetInbox(string playFabID) {
        if (!_inboxes.ContainsKey(playFabID)) {
            _inboxes.Add(playFabID, new List<PlayFabMessage>());
        }
        _currentInbox = playFabID;
        return _inboxes[playFabID];
    }

    // Matchmaking
    public void FindMatch() {
        // Starts public matchmaking from the player's own bucket. Without a Photon connection it
        // connects first, and OnConnectedToMaster schedules the first search after
        // _searchAttemptTime seconds.
        if (OutOfDate) {
            return;
        }

        HasActiveGame = false;
        _hadMatchStart = false;
        InMatchmaker = true;
        InPrivateGame = false;

        _searchStartTime = Time.time;
        _searchMin = _eloBucket;
        _searchMax = _eloBucket;
        _searchExpansion = 0;

        if (!PhotonNetwork.connected) {
            _connectMatchmaking = true;
            _connectPrivate = false;
            ConnectToPhoton();
        } else {
            FindMatchmakingRoom();
        }
    }

    /// <summary>
    /// Rejoins the remembered unfinished room, connecting first if needed; OnConnectedToMaster
    /// calls back here because HasActiveGame is set.
    /// </summary>
    public void RejoinGame() {
        if (OutOfDate) {
            return;
        }

        if (!PhotonNetwork.connected) {
            _connectMatchmaking = true;
            _connectPrivate = false;
            ConnectToPhoton();
        } else {
            _queryingPhoton = true;
            PhotonNetwork.ReJoinRoom(_reloadingRoom);
        }
    }

    /// <summary>
    /// Shifts the start countdown by the time the app was paused, only while disconnected and a
    /// countdown is running.
    /// </summary>
    public void UpdateTimeToStartFromReconnection(float pausedTime) {
        if (!IsConnected && TimeToStart > 0) {
            TimeToStart -= pausedTime;
        }
    }

    /// <summary>
    /// Clears the room flags but records in _hadMatchStart that a match had begun, then asks Photon
    /// to reconnect and rejoin. OnJoinedRoom uses that to restore InMatchmaker and HasActiveGame.
    /// Returns whether Photon accepted the request.
    /// </summary>
    public bool ReconnectToMatch() {
        if (OutOfDate) {
            return false;
        }

        _hadMatchStart = _hadMatchStart || HasMatchStarted;
        IsInGame = false;
        IsHost = false;
        HostIndex = 0;
        InMatchmaker = false;
        InPrivateGame = false;
        HasMatchStarted = false;
        HasGameStarted = false;
        _connectPrivate = false;
        _reconnecting = PhotonNetwork.ReconnectAndRejoin();
        _queryingPhoton = _reconnecting;
        _connectMatchmaking = _reconnecting;
        return _reconnecting;
    }

    /// <summary>
    /// Leaves the current room or search and resets every match flag at once.
    /// </summary>
    public void LeaveMatch() {
        // Leaving the matchmaker refreshes statistics and logs whether others were in the room and
        // whether the match had started.
        if (InMatchmaker && !_exitingPhoton) {
            UpdateStatistics();

            _eventData.Clear();
            _eventData.Add("version", Application.version);
            _eventData.Add("os", SystemInfo.operatingSystem);
            _eventData.Add("match", PlayersInRoom > 1);
            _eventData.Add("started", HasMatchStarted);
            EvoAnalytics.LogCustomEvent("mmLeft", _eventData);
        } else if (InPrivateGame && IsHost && !HasMatchStarted && !_exitingPhoton) {
            OnHostLeft();
        }

        InMatchmaker = false;
        InPrivateGame = false;
        IsInGame = false;
        IsHost = false;
        HostIndex = 0;
        HasMatchStarted = false;
        HasGameStarted = false;
        // While a connect or room operation is outstanding, the leave is deferred: _exitingPhoton
        // makes the operation's callback call LeaveMatch again, and that call leaves the room.
        if (_connectMatchmaking || _connectPrivate || _queryingPhoton) {
            _exitingPhoton = true;
        } else {
            _exitingPhoton = false;
            PhotonNetwork.LeaveRoom(false);
        }
    }

    /// <summary>
    /// Opens a matchmade room tagged with the rules version and the player's own bucket, so the SQL
    /// lobby can filter on both.
    /// </summary>
    private void CreateMatchmakingRoom() {
        _queryingPhoton = true;

        RoomOptions roomOptions = new RoomOptions {
            MaxPlayers = _matchmadeMaxHumans,
            PlayerTtl = MATCH_PLAYER_TTL,
            EmptyRoomTtl = MATCH_ROOM_TTL,
            PublishUserId = true,
            CustomRoomPropertiesForLobby = new string[] { VERSION_FILTER, ELO_FILTER },
            CustomRoomProperties = new Hashtable() {
                { VERSION_FILTER, VERSION_BASE },
                { ELO_FILTER, _eloBucket }
            }
        };
        // Room names are "MM" plus the UTC time to the second; a name clash fails with
        // GameIdAlreadyExists, and OnPhotonCreateRoomFailed schedules another search.
        PhotonNetwork.CreateRoom("MM" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss"), roomOptions, MATCH_LOBBY);
    }

    /// <summary>
    /// Joins a random matching room, or sometimes creates one when the lobby reports no rooms; the
    /// outcome arrives in OnJoinedRoom or OnPhotonRandomJoinFailed.
    /// </summary>
    private void FindMatchmakingRoom() {
        _queryingPhoton = true;

        // With no rooms, a room is created with probability _searchEmptyChance, raised by half
        // when nobody is in any room: the default 0.25 becomes 0.375.
        if (PhotonNetwork.countOfRooms <= 0) {
            if (UnityEngine.Random.value <= (PhotonNetwork.countOfPlayersInRooms <= 0 ? _searchEmptyChance * 1.5f : _searchEmptyChance)) {
                CreateMatchmakingRoom();
                return;
            }
        }
        
        // With a bucket range of 3..7 the filter reads "C0 = 0 AND C1 >= 3 AND C1 <= 7".
        string sqlFilter = VERSION_FILTER + " = " + VERSION_BASE + " AND " + ELO_FILTER + " >= " + _searchMin + " AND " + ELO_FILTER + " <= " + _searchMax;
        PhotonNetwork.JoinRandomRoom(null, _matchmadeMaxHumans, MatchmakingMode.FillRoom, MATCH_LOBBY, sqlFilter);
    }

    /// <summary>
    /// Turns the ranking into a bucket where higher is better: with _maxRankTotal 24, ranking 24
    /// gives 0 and ranking 13 gives 11. The result is clamped to 0.._maxRankTotal.
    /// </summary>
    private int ConvertEloToBucket() {
        return Mathf.Clamp(_maxRankTotal - _ranking, 0, _maxRankTotal);
    }

    // Private Matchmaking
    public void SendPrivateGameInvite(List<string> friends) {
        if (OutOfDate) {
            return;
        }

        ClearPreviousError();

        // Up to three invited friends are passed, and count includes the host, so two friends send
        // count 3. After the script answers, this client becomes host and opens its private room.
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "startCustomGame",
            FunctionParameter = new {
                version = Application.version,
                count = friends.Count + 1,
                one = friends.Count > 0 ? friends[0] : string.Empty,
                two = friends.Count > 1 ? friends[1] : string.Empty,
                three = friends.Count > 2 ? friends[2] : string.Empty
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, SendPrivateGameResponse, OnPlayFabError);
    }

    /// <summary>
    /// The host's room is named "CS" plus the UTC time to the second.
    /// </summary>
    public void SendPrivateGameResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        IsHost = true;
        JoinPrivateGame("CS" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss"));
    }

    /// <summary>
    /// Needs at least one invitation. Removes the local player from the invitation's player slots,
    /// then joins the invited room as a guest.
    /// </summary>
    public void AcceptInvitation() {
        //if the player is the first player, then when we drop the player from the invitation, make the second player the player that continues the game
        _acceptedInvitation = _invitations[0];
        if (_acceptedInvitation.PlayerOneID.Equals(_playFabID)) {
            _acceptedInvitation.PlayerOneID = _acceptedInvitation.PlayerTwoID;
            _acceptedInvitation.PlayerOneName = _acceptedInvitation.PlayerTwoName;
            _acceptedInvitation.PlayerOneAvatar = _acceptedInvitation.PlayerTwoAvatar;
            _acceptedInvitation.PlayerOneColor = _acceptedInvitation.PlayerTwoColor;
            _acceptedInvitation.PlayerOneDifficulty = _acceptedInvitation.PlayerTwoDifficulty;
            _acceptedInvitation.PlayerOnePersonality = _acceptedInvitation.PlayerTwoPersonality;
            _acceptedInvitation.PlayerTwoID = _acceptedInvitation.PlayerThreeID;
            _acceptedInvitation.PlayerTwoName = _acceptedInvitation.PlayerThreeName;
            _acceptedInvitation.PlayerTwoAvatar = _acceptedInvitation.PlayerThreeAvatar;
            _acceptedInvitation.PlayerTwoColor = _acceptedInvitation.PlayerThreeColor;
            _acceptedInvitation.PlayerTwoDifficulty = _acceptedInvitation.PlayerThreeDifficulty;
            _acceptedInvitation.PlayerTwoPersonality = _acceptedInvitation.PlayerThreePersonality;
        } else if (_acceptedInvitation.PlayerTwoID.Equals(_playFabID)) {
            _acceptedInvitation.PlayerTwoID = _acceptedInvitation.PlayerThreeID;
            _acceptedInvitation.PlayerTwoName = _acceptedInvitation.PlayerThreeName;
            _acceptedInvitation.PlayerTwoAvatar = _acceptedInvitation.PlayerThreeAvatar;
            _acceptedInvitation.PlayerTwoColor = _acceptedInvitation.PlayerThreeColor;
            _acceptedInvitation.PlayerTwoDifficulty = _acceptedInvitation.PlayerThreeDifficulty;
            _acceptedInvitation.PlayerTwoPersonality = _acceptedInvitation.PlayerThreePersonality;
        }
        IsHost = false;
        // The room comes from the original first invitation, which leaves the list after the join
        // starts.
        JoinPrivateGame(_invitations[0].GameID);
        _invitations.RemoveAt(0);
    }

    /// <summary>
    /// Declines the first invitation; it leaves the list only once the server answers.
    /// </summary>
    public void DeclineInvitation() {
        ClearPreviousError();

        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "declineCustomGame",
            FunctionParameter = new {
                version = Application.version,
                game = _invitations[0].GameID
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, DeclineInvitationResponse, OnPlayFabError);
    }

    private void DeclineInvitationResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        _invitations.RemoveAt(0);
    }

    /// <summary>
    /// Private rooms are invisible, hold up to four players, and use JoinOrCreateRoom, so the same
    /// call serves the host and the invitees. Without a connection the name waits in _privateRoom
    /// until OnConnectedToMaster.
    /// </summary>
    private void JoinPrivateGame(string roomName) {
        if (OutOfDate) {
            return;
        }

        IsInGame = false;
        HostIndex = 0;
        InMatchmaker = false;
        InPrivateGame = true;
        HasMatchStarted = false;
        HasGameStarted = false;

        if (!PhotonNetwork.connected) {
            _connectMatchmaking = false;
            _connectPrivate = true;
            _privateRoom = roomName;
            ConnectToPhoton();
        } else {
            _queryingPhoton = true;

            RoomOptions roomOptions = new RoomOptions {
                MaxPlayers = MAXIMUM_PLAYERS,
                PlayerTtl = MATCH_PLAYER_TTL,
                EmptyRoomTtl = MATCH_ROOM_TTL,
                IsVisible = false,
                PublishUserId = true
            };
            PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, PRIVATE_LOBBY);
        }
    }

    //room callable values
    public int PlayersInRoom { get { return PhotonNetwork.room != null ? PhotonNetwork.room.PlayerCount : 0 ; } }
    /// <summary>
    /// The match lists are filled by EnterGame and kept in step by the join and leave callbacks.
    /// </summary>
    public List<string> MatchIDs { get { return _matchIDs; } }
    public List<string> MatchNames { get { return _matchNames; } }
    public List<int> MatchAvatars { get { return _matchAvatars; } }
    public List<int> MatchColors { get { return _matchColors; } }

    /// <summary>
    /// Attaches the stored delegates to the engine's multiplayer hooks so local moves are
    /// broadcast. Each call adds them again, so it must be paired with DisableLocalEvents.
    /// </summary>
    public void EnableLocalEvents() {
        Evo.EvoManager.Instance.EvoAPI.onNewPhaseAvailable += _newPhaseHandler;
        Evo.EvoManager.Instance.EvoAPI.onPhaseChange += _phaseChangeHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnPlayFoodCard += _playFoodHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnTraitPlayAction += _traitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnUndoTraitPlayAction += _undoTraitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEndTraitPlayTurn += _endTraitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEatWateringHole += _wateringHoleHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEatCarnivore += _carnivoreHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnIntelligenceDiscard += _intelligenceDiscardHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnSkipFeedingTurn += _skipFeedingHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnSetTimer += _setTimer;
        Evo.EvoManager.Instance.EvoAPI.mpOnDropPlayer += _dropPlayer;
    }

    /// <summary>
    /// Detaches the same delegates, resets all match flags and leaves the room.
    /// </summary>
    public void DisableLocalEvents() {
        Evo.EvoManager.Instance.EvoAPI.onNewPhaseAvailable -= _newPhaseHandler;
        Evo.EvoManager.Instance.EvoAPI.onPhaseChange -= _phaseChangeHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnPlayFoodCard -= _playFoodHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnTraitPlayAction -= _traitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnUndoTraitPlayAction -= _undoTraitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEndTraitPlayTurn -= _endTraitPlayHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEatWateringHole -= _wateringHoleHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnEatCarnivore -= _carnivoreHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnIntelligenceDiscard -= _intelligenceDiscardHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnSkipFeedingTurn -= _skipFeedingHandler;
        Evo.EvoManager.Instance.EvoAPI.mpOnSetTimer -= _setTimer;
        Evo.EvoManager.Instance.EvoAPI.mpOnDropPlayer -= _dropPlayer;

        InMatchmaker = false;
        InPrivateGame = false;
        IsInGame = false;
        IsHost = false;
        HostIndex = 0;
        HasMatchStarted = false;
        HasGameStarted = false;
        PhotonNetwork.LeaveRoom(false);
    }

    /// <summary>
    /// Firebase token received for push; empty until OnTokenReceived runs.
    /// </summary>
    private string _deviceToken;

    /// <summary>
    /// Stores the token and tries to register it with PlayFab right away.
    /// </summary>
    private void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
        _deviceToken = token.Token;
        CheckPushStatus();
    }

    /// <summary>
    /// Push messages are only logged.
    /// </summary>
    private void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
        Debug.Log("PlayFab: Received a new message");
    }

    // Connection Events
    public override void OnConnectedToMaster() {
        Debug.LogWarning("Connected to Server");

        // Avatar properties are published first, so they are on the player before any room is
        // joined.
        SetAvatarsToPhoton(_playerAvatar, _playerColor, _speciesAvatar);

        // A reconnect-and-rejoin continues on its own into OnJoinedRoom, so nothing else is done
        // here.
        if (_reconnecting) {
            return;
        }
        // Otherwise it acts on the pending intent: a deferred leave, a rejoin of an unfinished
        // room, a delayed first search, or the queued private room. OnConnectServer(true) fires in
        // every case except a reconnect.
        if (_connectMatchmaking) {
            _connectMatchmaking = false;
            if (_exitingPhoton) {
                LeaveMatch();
            } else if (HasActiveGame) {
                RejoinGame();
            } else {
                _matchmadeSearching = true;
                _searchNextTime = Time.time + _searchAttemptTime;
            }
        } else if (_connectPrivate) {
            _connectPrivate = false;
            if (_exitingPhoton) {
                LeaveMatch();
            } else {
                JoinPrivateGame(_privateRoom);
                _privateRoom = string.Empty;
            }
        }
        if (OnConnectServer != null) {
            OnConnectServer(true);
        }
    }

    /// <summary>
    /// Clears every pending intent and the remembered room, so an unfinished game is no longer
    /// offered, then reports failure.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
        Debug.Log("Failed to Connect " + cause);

        _connectMatchmaking = false;
        _connectPrivate = false;
        _reconnecting = false;
        InMatchmaker = false;
        InPrivateGame = false;
        HasActiveGame = false;
        _reloadingRoom = null;
        _hadMatchStart = false;
        if (OnConnectServer != null) {
            OnConnectServer(false);
        }
    }

    /// <summary>
    /// Handles only the no-match case; other join failures are just logged.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
        Debug.LogWarning("Join Random Failed");
        // The error code arrives as the first element of codeAndMsg.
        if (int.Parse(codeAndMsg[0].ToString()) == ErrorCode.NoRandomMatchFound) {
            _queryingPhoton = false;
            if (OnNoMatchFound != null) {
                OnNoMatchFound();
            }
            if (_exitingPhoton) {
                LeaveMatch();
            } else if (Time.time >= _searchStartTime + _searchExpandTime * 3.0f && _searchMin == 0 && _searchMax == _maxRankTotal) {
                CreateMatchmakingRoom();
            } else {
                _matchmadeSearching = true;
                // Otherwise the next try is _searchAttemptTime plus or minus _searchFuzzyTime
                // seconds away, so waiting clients do not retry in lockstep.
                _searchNextTime = Time.time + UnityEngine.Random.Range(_searchAttemptTime - _searchFuzzyTime, _searchAttemptTime + _searchFuzzyTime);
                if (Time.time > _searchStartTime + _searchExpandTime * (_searchExpansion + 1)) {
                    _searchExpansion++;
                    // Each elapsed expand period widens the range by 2n-1 around the bucket. With
                    // bucket 5, step 1 gives 4..6 and step 2 gives 2..8. Past step 4 it covers
                    // 0.._maxRankTotal.
                    _searchMin = _searchExpansion > 4 ? 0 : Mathf.Max(_eloBucket - (_searchExpansion * 2 - 1), 0);
                    _searchMax = _searchExpansion > 4 ? _maxRankTotal : Mathf.Min(_eloBucket + (_searchExpansion * 2 - 1), _maxRankTotal);
                }
            }
        }
    }

    /// <summary>
    /// Room joins report on the master and the game server; only the game server join counts.
    /// </summary>
    public override void OnJoinedRoom() {
        Debug.LogWarning("Join Room");
        // A leave requested while the join was outstanding is finished here, dropping any
        // reconnect state.
        if (PhotonNetwork.Server == ServerConnection.GameServer) {
            _queryingPhoton = false;
            if (_exitingPhoton) {
                _hadMatchStart = false;
                _connectMatchmaking = false;
                _reconnecting = false;
                LeaveMatch();
            } else {
                if (!IsInGame) {
                    EnterGame();
                }

                if (OnJoinMatch != null) {
                    OnJoinMatch();
                }

                // After a reconnect-and-rejoin, the room counts as a matchmade one, and
                // HasActiveGame is restored from whether the match had begun, so StartMatch below
                // takes the rejoin path.
                if (_connectMatchmaking && _reconnecting) {
                    _connectMatchmaking = false;
                    _reconnecting = false;
                    InMatchmaker = true;
                    InPrivateGame = false;
                    HasActiveGame = _hadMatchStart;
                    _reloadingRoom = PhotonNetwork.room.Name;
                    _hadMatchStart = false;
                }

                // An unfinished game starts at once, without a countdown.
                if (HasActiveGame) {
                    StartMatch();
                }
            }
        }
    }

    /// <summary>
    /// Clears every pending intent and the remembered room, and reports the rejoin as failed.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
        Debug.LogWarning("Join Failed");

        _connectMatchmaking = false;
        _connectPrivate = false;
        _reconnecting = false;
        InMatchmaker = false;
        InPrivateGame = false;
        HasActiveGame = false;
        _reloadingRoom = null;
        _hadMatchStart = false;
        if(OnReconnectMatchResult != null) {
            OnReconnectMatchResult(false);
        }
    }

    /// <summary>
    /// OnCreateMatch fires only for rooms created on the game server.
    /// </summary>
    public override void OnCreatedRoom() {
        Debug.LogWarning("Create Room");

        if (PhotonNetwork.Server == ServerConnection.GameServer && OnCreateMatch != null) {
            OnCreateMatch();
        }
    }

    /// <summary>
    /// Only a room name clash is handled; other create failures are just logged.
    /// </summary>
    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
        Debug.LogWarning("Create Failed");

        // A clash finishes a deferred leave, schedules another search after _searchFuzzyTime
        // seconds, or makes a private host retry with a fresh timestamped name.
        if (int.Parse(codeAndMsg[0].ToString()) == ErrorCode.GameIdAlreadyExists) {
            if (_exitingPhoton) {
                LeaveMatch();
            } else if (InMatchmaker) {
                _matchmadeSearching = true;
                _searchNextTime = Time.time + _searchFuzzyTime;
            } else if (InPrivateGame && IsHost) {
                JoinPrivateGame("CS" + DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss"));
            }
        }
    }

    /// <summary>
    /// Marks this client as in a game, snapshots the players, starts the countdown unless
    /// reconnecting, asks the server for the room's biome, and resets the per-phase tracking.
    /// </summary>
    private void EnterGame() {
        IsInGame = true;

        _matchIDs.Clear();
        _matchNames.Clear();
        _matchAvatars.Clear();
        _matchColors.Clear();

        // This client goes first, then the others; the avatar values come from the properties
        // SetAvatarsToPhoton set.
        _matchIDs.Add(PhotonNetwork.player.UserId);
        _matchNames.Add(PhotonNetwork.player.NickName);
        _matchAvatars.Add((int)PhotonNetwork.player.CustomProperties[PROFILE_PICTURE]);
        _matchColors.Add((int)PhotonNetwork.player.CustomProperties[PROFILE_COLOR]);

        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) {
            _matchIDs.Add(PhotonNetwork.otherPlayers[i].UserId);
            _matchNames.Add(PhotonNetwork.otherPlayers[i].NickName);
            _matchAvatars.Add((int)PhotonNetwork.otherPlayers[i].CustomProperties[PROFILE_PICTURE]);
            _matchColors.Add((int)PhotonNetwork.otherPlayers[i].CustomProperties[PROFILE_COLOR]);
        }

        // A reconnect keeps the earlier countdown instead of restarting it.
        if (!_reconnecting) {
            AdjustMatchTimes();
        }

        // The room's biome comes from a server script keyed by room name.
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "getBiome",
            FunctionParameter = new {
                version = Application.version,
                roomName = PhotonNetwork.room.Name
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, BiomeResponse, OnPlayFabError);

        // Every phase gets an unreached flag and four zeroed action counters, one per possible
        // player slot.
        _phasePlayerCheck.Clear();
        _phaseActionCount.Clear();
        foreach (Core.API.Phase phase in Enum.GetValues(typeof(Core.API.Phase))) {
            _phasePlayerCheck[phase] = false;
            _phaseActionCount[phase] = new List<int>();
            for (int i = 0; i < 4; i++) {
                _phaseActionCount[phase].Add(0);
            }
        }
    }

    /// <summary>
    /// Applies the biome only when the value parses as an integer.
    /// </summary>
    private void BiomeResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        JsonObject data = (JsonObject)result.FunctionResult;
        object biome;
        data.TryGetValue(CUSTOM_BIOME, out biome);
        int biomeIndex;
        if(int.TryParse(biome.ToString(), out biomeIndex)) {
            PlatformManager.Instance.SelectedBiome = (Biome)biomeIndex;
        }
    }

    /// <summary>
    /// Ends the second step of DisconnectBackend.
    /// </summary>
    public override void OnLeftRoom() {
        Debug.LogWarning("LeftRoom");
        _quitting = false;
    }

    /// <summary>
    /// A newcomer is added once by UserId and restarts the countdown from now. With defaults, a
    /// second player at t=100 sets the start to 160, and a third at t=120 sets it to 150.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        Debug.LogWarning(newPlayer.NickName + " Joined");
        if (!_matchIDs.Contains(newPlayer.UserId)) {
            _matchIDs.Add(newPlayer.UserId);
            _matchNames.Add(newPlayer.NickName);
            _matchAvatars.Add((int)newPlayer.CustomProperties[PROFILE_PICTURE]);
            _matchColors.Add((int)newPlayer.CustomProperties[PROFILE_COLOR]);
            AdjustMatchTimes();
        }
    }

    /// <summary>
    /// Removes the player from all four match lists at the same index.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
        Debug.LogWarning(otherPlayer.NickName + " Left");

        for (int i = 0; i < _matchIDs.Count; i++) {
            if (otherPlayer.UserId.Equals(_matchIDs[i])) {
                _matchIDs.RemoveAt(i);
                _matchNames.RemoveAt(i);
                _matchAvatars.RemoveAt(i);
                _matchColors.RemoveAt(i);
                break;
            }
        }
        // Before the engine is set up, the drop waits in _pendingLeft for Update. Once it is
        // running, every engine player with that nickname is dropped at once.
        if (HasMatchStarted && !HasGameStarted) {
            _pendingLeft.Add(otherPlayer.NickName);
        } else if (HasMatchStarted && HasGameStarted) {
            for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++) {
                if (otherPlayer.NickName.Equals(Evo.EvoManager.Instance.EvoAPI.Players[i].PlayerName)) {
                    Evo.EvoManager.Instance.EvoAPI.OnDropPlayer(Evo.EvoManager.Instance.EvoAPI.Players[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sets the start time from the number of other players: one uses the two-player wait, two the
    /// three-player wait, three the four-player wait. The first time each count is reached in this
    /// search is recorded for analytics.
    /// </summary>
    private void AdjustMatchTimes() {
        switch (PhotonNetwork.otherPlayers.Length) {
            case MINIMUM_PLAYERS - 1:
                if (_searchTwoTime < _searchStartTime) {
                    _searchTwoTime = Time.time;
                }
                TimeToStart = Time.time + _joinTwoTime;
                break;
            case MAXIMUM_PLAYERS - 2:
                if (_searchTwoTime < _searchStartTime) {
                    _searchTwoTime = Time.time;
                }
                if (_searchThreeTime < _searchStartTime) {
                    _searchThreeTime = Time.time;
                }
                TimeToStart = Time.time + _joinThreeTime;
                break;
            case MAXIMUM_PLAYERS - 1:
                if (_searchTwoTime < _searchStartTime) {
                    _searchTwoTime = Time.time;
                }
                if (_searchThreeTime < _searchStartTime) {
                    _searchThreeTime = Time.time;
                }
                if (_searchFourTime < _searchStartTime) {
                    _searchFourTime = Time.time;
                }
                TimeToStart = Time.time + _joinFourTime;
                break;
        }
    }

    /// <summary>
    /// Gives up the unfinished game: local state forgets the room at once, and the server script is
    /// told this player left it.
    /// </summary>
    public void RejectRejoinRequest() {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "playerLeft",
            FunctionParameter = new {
                version = Application.version,
                room = _reloadingRoom
            }
        };

        HasActiveGame = false;
        _reloadingRoom = null;

        PlayFabClientAPI.ExecuteCloudScript(request, RejectRejoinResponse, OnPlayFabError);
    }

    private void RejectRejoinResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }
    }

    /// <summary>
    /// When the engine drops a player and names a new host, a non-host client checks whether it
    /// became host and records the host index.
    /// </summary>
    private void MPOnDropPlayer(Core.API.IPlayer player, Core.API.IPlayer newHost) {
        if (!IsHost && newHost != null) {
            IsHost = Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().IsHost();
            HostIndex = newHost.PlayerNum;
        }

        // Only the host reports the drop and the new host to the server, with -1 when there is
        // none.
        if (IsHost) {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
                FunctionName = "playerLeft",
                FunctionParameter = new {
                    version = Application.version,
                    room = PhotonNetwork.room.Name,
                    playerNumber = player.PlayerNum,
                    newHost = newHost != null ? newHost.PlayerNum : -1
                }
            };
            PlayFabClientAPI.ExecuteCloudScript(request, PlayerLeftResponse, OnPlayFabError);
        }
    }

    private void PlayerLeftResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }
    }

    //message handling
    public void OnEvent(byte eventCode, object content, int senderId) {
        // Called for every received Photon event. Codes without a case are ignored here. Game
        // actions go through Proxy handlers, which may queue them until they can be applied.
        ExitGames.Client.Photon.Hashtable data = content as ExitGames.Client.Photon.Hashtable;
        switch (eventCode) {
            case EVENT_GAME_START:
                StartMatch();
                break;
            case EVENT_FOOD_CARD_PLAY:
                ProxyOnPlayFoodCard(data, false);
                break;
            case EVENT_TRAIT_PLAY_ACTION:
                ProxyOnPlayTrait(data, false);
                break;
            case EVENT_TRAIT_PLAY_UNDO:
                ProxyOnUndoPlayTrait(data, false);
                break;
            case EVENT_TRAIT_PLAY_END:
                ProxyOnEndPlayTrait(data, false);
                break;
            case EVENT_FEEDING_WATERING_HOLE:
                ProxyOnFeedWateringHoleEvent(data, false);
                break;
            case EVENT_FEEDING_CARNIVORE:
                ProxyOnFeedCarnivoreEvent(data, false);
                break;
            case EVENT_FEEDING_INTELLIGENCE:
                ProxyOnPlayIntelligenceEvent(data, false);
                break;
            case EVENT_FEEDING_SKIP:
                ProxyOnSkipFeedingEvent(data, false);
                break;
            case EVENT_TIMER_START:
                ProxyOnTimerStart(data);
                break;
            case EVENT_HOST_DROPPED:
                ProxyOnHostLeft();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only a private host before the start sends the host-dropped event; guests leave when they
    /// receive it.
    /// </summary>
    private void OnHostLeft() {
        if(!IsHost || HasMatchStarted) {
            return;
        }
        PhotonNetwork.RaiseEvent(EVENT_HOST_DROPPED, new ExitGames.Client.Photon.Hashtable(), true, null);
    }

    /// <summary>
    /// The host ignores the event; everyone else leaves the match.
    /// </summary>
    private void ProxyOnHostLeft() {
        if(IsHost) {
            return;
        }
        LeaveMatch();
    }

    /// <summary>
    /// Runs once per match: later calls return at once. For a fresh game it closes the room,
    /// broadcasts the start and logs matchmaking waits. A rejoined game only sets the flags.
    /// </summary>
    public void StartMatch() {
        if (HasMatchStarted) {
            return;
        }

        if(!HasActiveGame) {
            //prevent players from joining a mid-game start
            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.IsOpen = false;
            // Cleared for each fresh start.
            _clientsReady = 0;

            //send all clients game start event
            PhotonNetwork.RaiseEvent(EVENT_GAME_START, new ExitGames.Client.Photon.Hashtable(), true, _webhookOptions);

            //matchmaking test data
            if (InMatchmaker) {
                _eventData.Clear();
                _eventData.Add("version", Application.version);
                _eventData.Add("os", SystemInfo.operatingSystem);
                if (_searchTwoTime > _searchStartTime) {
                    _eventData.Add("wait2", _searchTwoTime - _searchStartTime);
                }
                if (_searchThreeTime > _searchStartTime) {
                    _eventData.Add("wait3", _searchThreeTime - _searchStartTime);
                }
                if (_searchFourTime > _searchStartTime) {
                    _eventData.Add("wait4", _searchFourTime - _searchStartTime);
                }
                EvoAnalytics.LogCustomEvent("mm" + PlayersInRoom + "Started", _eventData);
            }
        }

        // The game itself starts later, when ClientReadyForGame gets the state from the server.
        HasMatchStarted = true;
        HasGameStarted = false;
    }

    // PlayFab Storage
    public void ClientReadyForGame() {
        // The accepted invitation is dropped once the game is ready. An unfinished game is rebuilt
        // through rejoinGame; otherwise startGame fetches the opening state.
        if (InPrivateGame && _acceptedInvitation != null) {
            _acceptedInvitation = null;
        }
        if (HasActiveGame) {
            RejoinGameRequest();
        } else {
            StartGameRequest();
        }
    }

    /// <summary>
    /// Asks the server for the opening state of this room; StartGameResponse may schedule a retry.
    /// </summary>
    private void StartGameRequest() {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "startGame",
            FunctionParameter = new {
                version = Application.version,
                roomName = PhotonNetwork.room.Name
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, StartGameResponse, OnPlayFabError);
    }

    /// <summary>
    /// If the server is still updating, Update retries after RETRY_RELOAD_TIME seconds. Otherwise
    /// the local index is found by matching each state player's PID with this client's Photon
    /// UserId.
    /// </summary>
    private void StartGameResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        // The result must hold "updating" and, when that is not true, "startState".
        JsonObject data = (JsonObject)result.FunctionResult;
        object updating;
        data.TryGetValue("updating", out updating);
        if (updating.ToString().ToLowerInvariant().Equals("true")) {
            Debug.Log(Time.time + ": Server is updating the game state");
            _retryReload = true;
            _retryReloadTime = Time.time;
            return;
        }

        object startState;
        data.TryGetValue("startState", out startState);
        Core.API.StartState state = JsonUtility.FromJson<Core.API.StartState>(startState.ToString());
        for (int i = 0; i < state.Players.Count; i++) {
            if (state.Players[i].PID == PhotonNetwork.player.UserId.ToString()) {
                Evo.EvoManager.Instance.LocalPlayerIndex = i;
                break;
            }
        }
        // In matchmade games, player 0 of the start state hosts; private games keep the host set
        // earlier.
        if (InMatchmaker) {
            IsHost = Evo.EvoManager.Instance.LocalPlayerIndex == 0;
            HostIndex = 0;
        }

        // Loading holds outgoing moves and queues live events until the FOOD_CARD phase arrives,
        // where OnNewPhaseAvailable finishes it.
        _loading = true;
        _loadingPhase = Core.API.Phase.FOOD_CARD;
        HasGameStarted = true;
        Evo.EvoManager.Instance.GameController.SetupMPGame(state);
    }

    /// <summary>
    /// Asks the server for the saved state of the remembered room.
    /// </summary>
    private void RejoinGameRequest() {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "rejoinGame",
            FunctionParameter = new {
                version = Application.version,
                room = _reloadingRoom
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, RejoinGameResponse, OnPlayFabError);
    }

    /// <summary>
    /// Rebuilds a game in progress: the retry on "updating" matches StartGameResponse, then host,
    /// empty slots, phase and logged actions are prepared before the game controller restarts.
    /// </summary>
    private void RejoinGameResponse(ExecuteCloudScriptResult result) {
        OnSuccessfulRequest();
        if (result.Error != null) {
            Debug.LogWarning(result.Error.Error);
            Debug.LogWarning(result.Error.Message);
            Debug.LogWarning(result.Error.StackTrace);
        }

        JsonObject data = (JsonObject)result.FunctionResult;
        object updating;
        data.TryGetValue("updating", out updating);
        if (updating.ToString().ToLowerInvariant().Equals("true")) {
            Debug.Log(Time.time + ": Server is updating the game state");
            _retryReload = true;
            _retryReloadTime = Time.time;
            return;
        }

        object restartState;
        data.TryGetValue("restartState", out restartState);
        Core.API.RestartState state = JsonUtility.FromJson<Core.API.RestartState>(restartState.ToString());
        // The local index comes from matching each saved player's PID with this client's Photon
        // UserId.
        for (int i = 0; i < state.Players.Count; i++) {
            if (state.Players[i].PID == PhotonNetwork.player.UserId.ToString()) {
                Evo.EvoManager.Instance.LocalPlayerIndex = i;
                break;
            }
        }
        // Host comes from the saved state, so a host change before the drop is kept.
        HostIndex = state.Host;
        IsHost = Evo.EvoManager.Instance.LocalPlayerIndex == HostIndex;
        // Cards and traits that came back as objects with an empty name stand for empty slots and
        // become null.
        for (int i = 0; i < state.WateringHole.Cards.Count; i++) {
            if (state.WateringHole.Cards[i] != null && string.IsNullOrEmpty(state.WateringHole.Cards[i].Name)) {
                state.WateringHole.Cards[i] = null;
            }
        }
        for (int i = 0; i < state.Players.Count; i++) {
            for (int j = 0; j < state.Players[i].Species.Count; j++) {
                for (int k = 0; k < state.Players[i].Species[j].Traits.Count; k++) {
                    if (state.Players[i].Species[j].Traits[k] != null && string.IsNullOrEmpty(state.Players[i].Species[j].Traits[k].Name)) {
                        state.Players[i].Species[j].Traits[k] = null;
                    }
                }
            }
        }

        // Replay targets the saved phase: that phase is marked reached and its counters zeroed
        // before the logged actions are counted.
        _loading = true;
        _loadingPhase = (Core.API.Phase) state.Phase;
        _phasePlayerCheck[_loadingPhase] = true;
        for (int i = 0; i < _phaseActionCount[_loadingPhase].Count; i++) {
            _phaseActionCount[_loadingPhase][i] = 0;
        }
        // In FOOD_CARD, watering hole slot i belongs to player i. Each played card is put back in
        // that player's hand and queued as a play with action index 0, so the replay plays it
        // again; that player's turn is marked ended and their count set to 1.
        if (_loadingPhase == Core.API.Phase.FOOD_CARD) {
            state.HasEndedTurn = new List<bool>();
            for (int i = 0; i < state.WateringHole.Cards.Count; i++) {
                if(state.WateringHole.Cards[i] != null) {
                    state.Players[i].Hand.Add(state.WateringHole.Cards[i]);
                    ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
                    eventData.Add(EVENT_DATA_ACTION_INDEX, 0);
                    eventData.Add(EVENT_DATA_PLAYER_INDEX, i);
                    eventData.Add(EVENT_DATA_CARD_INDEX, state.WateringHole.Cards[i].Index);
                    _loadingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FOOD_CARD_PLAY, eventData));
                    state.HasEndedTurn.Add(true);
                    _phaseActionCount[_loadingPhase][i] = 1;
                } else {
                    state.HasEndedTurn.Add(false);
                }
            }
            state.WateringHole.Cards.Clear();
        } else if (_loadingPhase == Core.API.Phase.TRAIT_PLAY) {
            state.HasEndedTurn = new List<bool>();
            for (int i = 0; i < state.Players.Count; i++) {
                state.HasEndedTurn.Add(false);
            }
            for (int i = 0; i < state.Actions.Count; i++) {
                ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
                // For example, a player with logged indices 0, 1 and 2 ends with count 3.
                if (_phaseActionCount[_loadingPhase][state.Actions[i].p] < state.Actions[i].i + 1) {
                    _phaseActionCount[_loadingPhase][state.Actions[i].p] = state.Actions[i].i + 1;
                }
                switch (state.Actions[i].e) {
                    case EVENT_TRAIT_PLAY_ACTION:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        eventData.Add(EVENT_DATA_SPECIES_INDEX, state.Actions[i].s);
                        eventData.Add(EVENT_DATA_CARD_INDEX, state.Actions[i].c);
                        eventData.Add(EVENT_DATA_TRAIT_SLOT, state.Actions[i].t);
                        eventData.Add(EVENT_DATA_TRAIT_ACTION, state.Actions[i].a);
                        eventData.Add(EVENT_DATA_NEW_SPECIES_DIRECTION, state.Actions[i].d);
                        break;
                    case EVENT_TRAIT_PLAY_END:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        state.HasEndedTurn[state.Actions[i].p] = true;
                        break;
                }
                _loadingEvents.Enqueue(new PhotonQueuedEvent((byte)state.Actions[i].e, eventData));
            }
        } else if (_loadingPhase == Core.API.Phase.FEEDING) {
            for (int i = 0; i < state.Actions.Count; i++) {
                ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
                // Here the count is raised to the highest logged index itself.
                if(_phaseActionCount[_loadingPhase][state.Actions[i].p] < state.Actions[i].i) {
                    _phaseActionCount[_loadingPhase][state.Actions[i].p] = state.Actions[i].i;
                }
                switch (state.Actions[i].e) {
                    case EVENT_FEEDING_WATERING_HOLE:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        eventData.Add(EVENT_DATA_SPECIES_INDEX, state.Actions[i].s);
                        eventData.Add(EVENT_DATA_IS_AUTOFEED, state.Actions[i].iaf);
                        break;
                    case EVENT_FEEDING_CARNIVORE:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        eventData.Add(EVENT_DATA_SPECIES_INDEX, state.Actions[i].s);
                        eventData.Add(EVENT_DATA_PREY_PLAYER, state.Actions[i].pp);
                        eventData.Add(EVENT_DATA_PREY_SPECIES, state.Actions[i].ps);
                        break;
                    case EVENT_FEEDING_INTELLIGENCE:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        eventData.Add(EVENT_DATA_SPECIES_INDEX, state.Actions[i].s);
                        eventData.Add(EVENT_DATA_CARD_INDEX, state.Actions[i].c);
                        break;
                    case EVENT_FEEDING_SKIP:
                        eventData.Add(EVENT_DATA_ACTION_INDEX, state.Actions[i].i);
                        eventData.Add(EVENT_DATA_PLAYER_INDEX, state.Actions[i].p);
                        break;
                }
                _loadingEvents.Enqueue(new PhotonQueuedEvent((byte)state.Actions[i].e, eventData));
            }
        }
        // The restart state goes to the game controller; the queued events wait for
        // OnNewPhaseAvailable.
        HasGameStarted = true;
        Evo.EvoManager.Instance.GameController.RestartMPGame(state);
    }

    /// <summary>
    /// Called by the engine when a phase becomes available.
    /// </summary>
    private void OnNewPhaseAvailable(Core.API.Phase phase) {
        bool resolveAhead = _loading && _loadingPhase == phase;
        // When the replay target phase arrives, all rebuilt events are applied first, then the
        // live events that waited.
        if (resolveAhead) {
            while (_loadingEvents.Count > 0) {
                ProcessQueuedEvent(phase, _loadingEvents.Dequeue(), true);
            }
            // A waiting live event is applied only if its action index is at or above the player's
            // count, since lower indices were already covered by the replay. If player 2's count
            // is 3, an event with index 2 is dropped, and one with index 3 is applied and raises
            // the count to 4.
            while (_pendingEvents.Count > 0) {
                PhotonQueuedEvent serverEvent = _pendingEvents.Dequeue();
                if (_phaseActionCount[_loadingPhase][(int)serverEvent.EventData[EVENT_DATA_PLAYER_INDEX]] <= (int)serverEvent.EventData[EVENT_DATA_ACTION_INDEX]) {
                    _phaseActionCount[_loadingPhase][(int)serverEvent.EventData[EVENT_DATA_PLAYER_INDEX]] = (int)serverEvent.EventData[EVENT_DATA_ACTION_INDEX] + 1;
                    ProcessQueuedEvent(phase, serverEvent, true);
                }
            }
            HasActiveGame = false;
            _loading = false;
            _reloadingRoom = null;
            _loadingPhase = Core.API.Phase.GAME_END;
        } else if (phase == Core.API.Phase.FOOD_CARD || phase == Core.API.Phase.TRAIT_PLAY || phase == Core.API.Phase.FEEDING) {
            while (_pendingEvents.Count > 0) {
                ProcessQueuedEvent(phase, _pendingEvents.Dequeue(), false);
            }
        }
    }

    /// <summary>
    /// Routes by the phase being applied. In FOOD_CARD every event is applied as a food card play.
    /// In TRAIT_PLAY and FEEDING the code picks the handler, and codes from other phases are
    /// dropped. Other phases drop everything.
    /// </summary>
    private void ProcessQueuedEvent(Core.API.Phase phase, PhotonQueuedEvent serverEvent, bool loading) {
        switch (phase) {
            case Core.API.Phase.FOOD_CARD:
                ProxyOnPlayFoodCard(serverEvent.EventData, loading);
                break;
            case Core.API.Phase.TRAIT_PLAY:
                switch (serverEvent.EventID) {
                    case EVENT_TRAIT_PLAY_ACTION:
                        ProxyOnPlayTrait(serverEvent.EventData, loading);
                        break;
                    case EVENT_TRAIT_PLAY_UNDO:
                        ProxyOnUndoPlayTrait(serverEvent.EventData, loading);
                        break;
                    case EVENT_TRAIT_PLAY_END:
                        ProxyOnEndPlayTrait(serverEvent.EventData, loading);
                        break;
                }
                break;
            case Core.API.Phase.FEEDING:
                switch (serverEvent.EventID) {
                    case EVENT_FEEDING_WATERING_HOLE:
                        ProxyOnFeedWateringHoleEvent(serverEvent.EventData, loading);
                        break;
                    case EVENT_FEEDING_CARNIVORE:
                        ProxyOnFeedCarnivoreEvent(serverEvent.EventData, loading);
                        break;
                    case EVENT_FEEDING_INTELLIGENCE:
                        ProxyOnPlayIntelligenceEvent(serverEvent.EventData, loading);
                        break;
                    case EVENT_FEEDING_SKIP:
                        ProxyOnSkipFeedingEvent(serverEvent.EventData, loading);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Tells the others this client reached a phase, then applies the same marking locally.
    /// </summary>
    private void OnPhaseChanged(Core.API.Phase phase) {
        ExitGames.Client.Photon.Hashtable phaseData = new ExitGames.Client.Photon.Hashtable();
        phaseData.Add(EVENT_DATA_PLAYER_INDEX, Evo.EvoManager.Instance.LocalPlayerIndex);
        phaseData.Add(EVENT_DATA_PHASE, (int)phase);
        PhotonNetwork.RaiseEvent(EVENT_CLIENT_PHASE_READY, phaseData, true, _webhookOptions);
        ClientReadyAtPhase(phaseData);
    }

    /// <summary>
    /// Marks a phase as reached and resets its counters, and unmarks the previous phase.
    /// </summary>
    private void ClientReadyAtPhase(ExitGames.Client.Photon.Hashtable phaseData) {
        Core.API.Phase phase = (Core.API.Phase) (int) phaseData[EVENT_DATA_PHASE];
        // Ignored while a reload is still heading to that phase, so the replay counts are kept.
        if (HasActiveGame && _loading && _loadingPhase == phase) {
            return;
        }

        _phasePlayerCheck[phase] = true;
        for (int i = 0; i < _phaseActionCount[phase].Count; i++) {
            _phaseActionCount[phase][i] = 0;
        }
        // ROUND_START unmarks ROUND_END. Any other phase except NotStarted unmarks the enum value
        // just below it.
        if (phase == Core.API.Phase.ROUND_START) {
            _phasePlayerCheck[Core.API.Phase.ROUND_END] = false;
            for (int i = 0; i < _phaseActionCount[Core.API.Phase.ROUND_END].Count; i++) {
                _phaseActionCount[Core.API.Phase.ROUND_END][i] = 0;
            }
        } else if (phase != Core.API.Phase.NotStarted) {
            _phasePlayerCheck[phase - 1] = false;
            for (int i = 0; i < _phaseActionCount[phase - 1].Count; i++) {
                _phaseActionCount[phase - 1][i] = 0;
            }
        }
    }

    /// <summary>
    /// Broadcasts timer changes only for local or locally hosted players, without the webhook and
    /// without an action index.
    /// </summary>
    private void MPOnSetTimer(Core.API.IPlayer player, bool isEnabled, float timeLimit) {
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable phaseData = new ExitGames.Client.Photon.Hashtable();
        phaseData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        phaseData.Add(EVENT_DATA_IS_TIMER_ENABLED, isEnabled);
        phaseData.Add(EVENT_DATA_TIME_LIMIT, timeLimit);
        PhotonNetwork.RaiseEvent(EVENT_TIMER_START, phaseData, true, null);
    }

    /// <summary>
    /// Applies another player's timer change to the turn timer; this client's own echo is ignored,
    /// and timer events are never queued.
    /// </summary>
    private void ProxyOnTimerStart(ExitGames.Client.Photon.Hashtable timerData) {
        int playerIndex = (int) timerData[EVENT_DATA_PLAYER_INDEX];
        bool isTimerEnabled = (bool) timerData[EVENT_DATA_IS_TIMER_ENABLED];
        float timeLimit = (float) timerData[EVENT_DATA_TIME_LIMIT];

        if (IsPlayerLocal(playerIndex)) {
            return;
        }

        Evo.EvoManager.Instance.PlaySpaceController.TurnTimer.OnSetTimerHandler(playerIndex, isTimerEnabled, timeLimit);
    }

    /// <summary>
    /// Outgoing moves are suppressed while loading, so replayed actions are not sent again. Only
    /// local or locally hosted players are broadcast.
    /// </summary>
    private void MPOnPlayFoodCard(Core.API.IPlayer player, int foodCardIndex) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        // Action index is always 0, since each player plays one food card per FOOD_CARD phase.
        eventData.Add(EVENT_DATA_ACTION_INDEX, 0);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        eventData.Add(EVENT_DATA_CARD_INDEX, foodCardIndex);
        PhotonNetwork.RaiseEvent(EVENT_FOOD_CARD_PLAY, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies a food card play from the network or the replay.
    /// </summary>
    private void ProxyOnPlayFoodCard(ExitGames.Client.Photon.Hashtable foodCardData, bool loading) {
        // The event is queued while in a room whose match has not started, while a reload runs and
        // this is not the replay itself, or before this client has reached FOOD_CARD.
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.FOOD_CARD])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FOOD_CARD_PLAY, foodCardData));
            return;
        }

        int playerIndex = (int) foodCardData[EVENT_DATA_PLAYER_INDEX];
        int foodCardIndex = (int) foodCardData[EVENT_DATA_CARD_INDEX];

        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];

        // Finds the card by its Index in the hand, falling back to the first card when no match
        // exists.
        Core.API.Card selectedFoodCard = player.CardsInHand[0];
        for (int i = 0; i < player.CardsInHand.Count; i++) {
            if (player.CardsInHand[i].Index == foodCardIndex) {
                selectedFoodCard = player.CardsInHand[i];
                break;
            }
        }

        if (Evo.EvoManager.Instance.EvoAPI.CanTakeTurn(player)) {
            Evo.EvoManager.Instance.EvoAPI.DiscardFoodCard(player, selectedFoodCard);
        }
    }

    /// <summary>
    /// The post-increment sends the current index and advances the counter, so a player's trait
    /// actions are numbered 0, 1, 2 within the phase.
    /// </summary>
    private void MPOnTraitPlayAction(Core.API.IPlayer player, Core.API.TraitAction traitAction) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        // Undo and end-turn share this counter, so all of a player's trait-phase events are
        // numbered in one sequence.
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.TRAIT_PLAY][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        eventData.Add(EVENT_DATA_SPECIES_INDEX, traitAction.SpeciesIndex);
        eventData.Add(EVENT_DATA_CARD_INDEX, traitAction.TraitCardIndex);
        eventData.Add(EVENT_DATA_TRAIT_SLOT, traitAction.traitSlot);
        eventData.Add(EVENT_DATA_TRAIT_ACTION, (int) traitAction.selectedOption);
        eventData.Add(EVENT_DATA_NEW_SPECIES_DIRECTION, traitAction.NewSpeciesDirection);
        PhotonNetwork.RaiseEvent(EVENT_TRAIT_PLAY_ACTION, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies a trait-phase action with the same queuing rule as food cards.
    /// </summary>
    private void ProxyOnPlayTrait(ExitGames.Client.Photon.Hashtable traitData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.TRAIT_PLAY])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_TRAIT_PLAY_ACTION, traitData));
            return;
        }

        int origPlayerIndex = (int) traitData[EVENT_DATA_PLAYER_INDEX];
        int origSpeciesIndex = (int) traitData[EVENT_DATA_SPECIES_INDEX];
        int origTraitCardIndex = (int) traitData[EVENT_DATA_CARD_INDEX];
        int traitSlotIndex = (int) traitData[EVENT_DATA_TRAIT_SLOT];
        Core.API.TraitPlayOptions newSpeciesPosition = (Core.API.TraitPlayOptions) (int) traitData[EVENT_DATA_TRAIT_ACTION];
        int newSpeciesDirection = (int) traitData[EVENT_DATA_NEW_SPECIES_DIRECTION];

        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[origPlayerIndex];

        // AddSpecies has no target species; every other option acts on the species at the sent
        // index.
        Core.API.ISpecies selectedSpecies = null;
        if (newSpeciesPosition != Core.API.TraitPlayOptions.AddSpecies) {
            selectedSpecies = player.AllSpecies[origSpeciesIndex];
        }

        Core.API.Card selectedTraitCard = player.CardsInHand[0];
        for (int i = 0; i < player.CardsInHand.Count; i++) {
            if (player.CardsInHand[i].Index == origTraitCardIndex) {
                selectedTraitCard = player.CardsInHand[i];
                break;
            }
        }

        // The sent option chooses the engine call; nothing is applied when the engine says the
        // player cannot act now.
        if (Evo.EvoManager.Instance.EvoAPI.CanTakeTurn(player)) {
            switch (newSpeciesPosition) {
                case Core.API.TraitPlayOptions.AddPopulation:
                    Evo.EvoManager.Instance.EvoAPI.AddPopulation(player, selectedSpecies, selectedTraitCard);
                    break;
                case Core.API.TraitPlayOptions.AddBodysize:
                    Evo.EvoManager.Instance.EvoAPI.AddBodySize(player, selectedSpecies, selectedTraitCard);
                    break;
                case Core.API.TraitPlayOptions.AddSpecies:
                    Evo.EvoManager.Instance.EvoAPI.AddSpecies(player, (Core.API.SpeciesPosition)newSpeciesDirection, selectedTraitCard);
                    break;
                case Core.API.TraitPlayOptions.AddTrait:
                    Evo.EvoManager.Instance.EvoAPI.AddTrait(player, selectedSpecies, selectedTraitCard, traitSlotIndex, false, false, false, false);
                    break;
                case Core.API.TraitPlayOptions.RemoveTrait:
                    Evo.EvoManager.Instance.EvoAPI.RemoveTrait(player, selectedSpecies, traitSlotIndex, false);
                    break;
                case Core.API.TraitPlayOptions.ReplaceTrait:
                    Evo.EvoManager.Instance.EvoAPI.ReplaceTrait(player, selectedSpecies, selectedTraitCard, traitSlotIndex, false);
                    break;
            }
        } else {
            Debug.LogError("This player is CHEATING!");
        }
    }

    /// <summary>
    /// Undo is broadcast with the next action index, like other trait actions.
    /// </summary>
    private void MPOnUndoTraitPlayAction(Core.API.IPlayer player) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.TRAIT_PLAY][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        PhotonNetwork.RaiseEvent(EVENT_TRAIT_PLAY_UNDO, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies an undo with the usual queuing rule, only when the player can act.
    /// </summary>
    private void ProxyOnUndoPlayTrait(ExitGames.Client.Photon.Hashtable traitData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.TRAIT_PLAY])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_TRAIT_PLAY_UNDO, traitData));
            return;
        }

        int playerIndex = (int) traitData[EVENT_DATA_PLAYER_INDEX];
        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];

        if (Evo.EvoManager.Instance.EvoAPI.CanTakeTurn(player)) {
            Evo.EvoManager.Instance.EvoAPI.UndoTraitPlay(player);
        }
    }

    /// <summary>
    /// Ending the trait turn also takes the next action index.
    /// </summary>
    private void MPOnEndTraitsPlayTurn(Core.API.IPlayer player) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.TRAIT_PLAY][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        PhotonNetwork.RaiseEvent(EVENT_TRAIT_PLAY_END, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies a remote end-turn with the usual queuing rule.
    /// </summary>
    private void ProxyOnEndPlayTrait(ExitGames.Client.Photon.Hashtable traitData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.TRAIT_PLAY])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_TRAIT_PLAY_END, traitData));
            return;
        }

        int playerIndex = (int) traitData[EVENT_DATA_PLAYER_INDEX];

        // Live echoes of this client's own end-turn are skipped, since the engine already ended
        // that turn; during the replay they are applied.
        if (IsPlayerLocal(playerIndex) && !loading) {
            return;
        }
       
        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];

        if (Evo.EvoManager.Instance.EvoAPI.CanTakeTurn(player)) {
            Evo.EvoManager.Instance.EvoAPI.EndTraitsPlayTurn(player);
        }
    }

    /// <summary>
    /// Watering hole feeds take the next feeding index.
    /// </summary>
    private void MPOnEatWateringHole(Core.API.IPlayer player, int speciesIndex, bool isAutoFeed) {
        if (_loading) {
            return;
        }
        // Auto-feed events are sent for any player, not only local ones; chosen feeds need a local
        // or locally hosted player.
        if (!IsPlayerLocal(player.PlayerNum) && !isAutoFeed) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.FEEDING][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        eventData.Add(EVENT_DATA_SPECIES_INDEX, speciesIndex);
        eventData.Add(EVENT_DATA_IS_AUTOFEED, isAutoFeed ? 1 : 0);
        PhotonNetwork.RaiseEvent(EVENT_FEEDING_WATERING_HOLE, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Events flagged auto-feed are dropped on receipt, before any queuing, so only chosen feeds
    /// are applied from the network.
    /// </summary>
    private void ProxyOnFeedWateringHoleEvent(ExitGames.Client.Photon.Hashtable feedingData, bool loading) {
        bool isAutoFeed = (int) feedingData[EVENT_DATA_IS_AUTOFEED] > 0;
        if (isAutoFeed) {
            return;
        }

        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.FEEDING])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FEEDING_WATERING_HOLE, feedingData));
            return;
        }

        int playerIndex = (int) feedingData[EVENT_DATA_PLAYER_INDEX];
        int speciesIndex = (int) feedingData[EVENT_DATA_SPECIES_INDEX];

        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];

        Core.API.ISpecies species = player.AllSpecies[speciesIndex];

        if (isAutoFeed && Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().IsHost()) {
            return;
        }

        Evo.EvoManager.Instance.EvoAPI.FeedFromWateringHole(species, isAutoFeed);
    }

    /// <summary>
    /// Carnivore attacks send the attacker's player and species with the prey's player and species.
    /// </summary>
    private void MPOnEatCarnivore(Core.API.IPlayer attackerPlayer, Core.API.IPlayer preyPlayer, int attackerIndex, int preyIndex) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(attackerPlayer.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.FEEDING][attackerPlayer.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, attackerPlayer.PlayerNum);
        eventData.Add(EVENT_DATA_SPECIES_INDEX, attackerIndex);
        eventData.Add(EVENT_DATA_PREY_PLAYER, preyPlayer.PlayerNum);
        eventData.Add(EVENT_DATA_PREY_SPECIES, preyIndex);
        PhotonNetwork.RaiseEvent(EVENT_FEEDING_CARNIVORE, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies an attack with the usual queuing rule, resolving both species by player and species
    /// index.
    /// </summary>
    private void ProxyOnFeedCarnivoreEvent(ExitGames.Client.Photon.Hashtable feedingData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.FEEDING])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FEEDING_CARNIVORE, feedingData));
            return;
        }

        int playerIndex = (int) feedingData[EVENT_DATA_PLAYER_INDEX];
        int speciesIndex = (int) feedingData[EVENT_DATA_SPECIES_INDEX];
        int preyPlayerIndex = (int) feedingData[EVENT_DATA_PREY_PLAYER];
        int preySpeciesIndex = (int) feedingData[EVENT_DATA_PREY_SPECIES];

        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];
        Core.API.ISpecies species = player.AllSpecies[speciesIndex];

        Core.API.IPlayer preyPlayer = Evo.EvoManager.Instance.EvoAPI.Players[preyPlayerIndex];
        Core.API.ISpecies preySpecies = preyPlayer.AllSpecies[preySpeciesIndex];

        Evo.EvoManager.Instance.EvoAPI.FeedCarnivore(preySpecies, species);
    }

    /// <summary>
    /// Intelligence discards send the species and the discarded card's Index.
    /// </summary>
    private void MPOnIntelligenceDiscard(Core.API.IPlayer player, int speciesIndex, int discardedCardIndex) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.FEEDING][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        eventData.Add(EVENT_DATA_SPECIES_INDEX, speciesIndex);
        eventData.Add(EVENT_DATA_CARD_INDEX, discardedCardIndex);
        PhotonNetwork.RaiseEvent(EVENT_FEEDING_INTELLIGENCE, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies the discard with the usual queuing rule.
    /// </summary>
    private void ProxyOnPlayIntelligenceEvent(ExitGames.Client.Photon.Hashtable feedingData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.FEEDING])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FEEDING_INTELLIGENCE, feedingData));
            return;
        }

        int playerIndex = (int) feedingData[EVENT_DATA_PLAYER_INDEX];
        int speciesIndex = (int) feedingData[EVENT_DATA_SPECIES_INDEX];
        int discardedCardIndex = (int) feedingData[EVENT_DATA_CARD_INDEX];

        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];

        Core.API.ISpecies species = player.AllSpecies[speciesIndex];

        // Finds the card by its Index, falling back to the first card in hand when no match
        // exists.
        int discardIndex = 0;
        for (int i = 0; i < player.CardsInHand.Count; i++) {
            if (player.CardsInHand[i].Index == discardedCardIndex) {
                discardIndex = i;
                break;
            }
        }

        Core.API.Card discardedCard = player.CardsInHand[discardIndex];
        List<Core.API.Card> discardedCards = new List<Core.API.Card>();
        discardedCards.Add(discardedCard);

        Evo.EvoManager.Instance.EvoAPI.IntelligenceDiscard(species, discardedCards);
    }

    /// <summary>
    /// Skipping a feeding turn takes the next feeding index.
    /// </summary>
    private void MPOnSkipFeedingTurn(Core.API.IPlayer player) {
        if (_loading) {
            return;
        }
        if (!IsPlayerLocal(player.PlayerNum)) {
            return;
        }
        ExitGames.Client.Photon.Hashtable eventData = new ExitGames.Client.Photon.Hashtable();
        eventData.Add(EVENT_DATA_ACTION_INDEX, _phaseActionCount[Core.API.Phase.FEEDING][player.PlayerNum]++);
        eventData.Add(EVENT_DATA_PLAYER_INDEX, player.PlayerNum);
        PhotonNetwork.RaiseEvent(EVENT_FEEDING_SKIP, eventData, true, _webhookOptions);
    }

    /// <summary>
    /// Applies a skip with the usual queuing rule.
    /// </summary>
    private void ProxyOnSkipFeedingEvent(ExitGames.Client.Photon.Hashtable feedingData, bool loading) {
        if ((IsInGame && !HasMatchStarted) || (_loading && !loading || !_phasePlayerCheck[Core.API.Phase.FEEDING])) {
            _pendingEvents.Enqueue(new PhotonQueuedEvent(EVENT_FEEDING_SKIP, feedingData));
            return;
        }

        int playerIndex = (int) feedingData[EVENT_DATA_PLAYER_INDEX];
        Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerIndex];
        Evo.EvoManager.Instance.EvoAPI.SkipFeedingTurn(player);
    }

    // PUN Chat
    public void SendGameMessage(string message) {
        // Publishes to the room's chat channel; nothing is sent before a chat client exists.
        if (_chatClient != null) {
            _chatClient.PublishMessage(PhotonNetwork.room.Name, message);
        }
    }

    /// <summary>
    /// Copies the channel history into two reused lists and hands those same lists out, so the next
    /// call clears what an earlier caller holds.
    /// </summary>
    public void GetPreviousGameMessages(out List<string> senders, out List<string> messages) {
        _previousGameMessages.Clear();
        _previousGameMessageSenders.Clear();
        if (_chatClient != null && _chatClient.PublicChannels.ContainsKey(PhotonNetwork.room.Name)) {
            List<string> chatSenders = _chatClient.PublicChannels[PhotonNetwork.room.Name].Senders;
            List<object> chatMessages = _chatClient.PublicChannels[PhotonNetwork.room.Name].Messages;
            for (int i = 0; i < chatSenders.Count; i++) {
                _previousGameMessageSenders.Add(chatSenders[i]);
                _previousGameMessages.Add(chatMessages[i].ToString());
            }
        }
        senders = _previousGameMessageSenders;
        messages = _previousGameMessages;
    }

    public void OnDisconnected() {
        Debug.LogWarning("Chat Disconnected");
    }

    public void OnConnected() {
        Debug.LogWarning("Chat Connected");
    }

    /// <summary>
    /// Keeps only messages from this room's channel whose sender is another player in the room and
    /// not muted. It then raises OnGameMessage with reused lists, which are empty for other
    /// channels.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages) {
        _gameMessages.Clear();
        _gameMessageSenders.Clear();
        if (_chatClient != null) {
            if (channelName.Equals(PhotonNetwork.room.Name)) {
                for (int i = 0; i < senders.Length; i++) {
                    for (int j = 0; j < PhotonNetwork.otherPlayers.Length; j++) {
                        // A sender is compared with every other player's UserId, so chat from
                        // anyone outside the room is dropped.
                        if (senders[i].Equals(PhotonNetwork.otherPlayers[j].UserId) && !_muteList.Contains(senders[i])) {
                            _gameMessageSenders.Add(senders[i]);
                            _gameMessages.Add(messages[i].ToString());
                        }
                    }
                }
            }
	        // The lists are cleared at the start of each call, so listeners must copy any entries
	        // they keep.
	        if(OnGameMessage != null) {
		        OnGameMessage(_gameMessageSenders, _gameMessages);
	        }
        }
    }

    // Events that all callbacks implement (not all are used in Photon Chat):
    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) {}
    public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state) {}
    public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {}
    public void OnPrivateMessage(string sender, object message, string channelName) {}
    public void OnSubscribed(string[] channels, bool[] results) {}
    public void OnUnsubscribed(string[] channels) {}

    /// <summary>
    /// Counts the local player and AI players hosted on this client as local, so this client
    /// broadcasts their moves and skips their echoes. Outside a game only the local index matches.
    /// </summary>
    private bool IsPlayerLocal(int playerNum) {
        if (playerNum == Evo.EvoManager.Instance.LocalPlayerIndex) {
            return true;
        }
        if (Evo.EvoManager.Instance.EvoAPI != null) {
            Core.API.IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[playerNum];
            if (player.PlayerType == Core.API.PlayerType.AI) {
                Core.API.AIPlayer aiPlayer = (Core.API.AIPlayer)player;
                return aiPlayer != null && aiPlayer.IsHostedLocally;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Default PlayFab error callback.
    /// </summary>
    public void OnPlayFabError(PlayFabError error) {
        ProcessError(error);
    }

    /// <summary>
    /// Connection-type errors switch Online off, which sends later writes to the offline caches.
    /// Every error sets HasError and the error code.
    /// </summary>
    private void ProcessError(PlayFabError error) {
        switch (error.Error) {
            case PlayFabErrorCode.ConnectionError:
            case PlayFabErrorCode.ServiceUnavailable:
            case PlayFabErrorCode.ServiceUnavailableDueToServerUpdate:
                Debug.Log(Time.time + ": Offline");
                Online = false;
                break;
        }

        Debug.LogWarning(Time.time + ": " + (int) error.Error + " " + error.Error + " " + error.ErrorMessage);
        HasError = true;
        PlayFabErrorCode = error.Error;
        // The message is the localization term "Error_" plus the numeric code; a code of 1123
        // looks up Error_1123.
        ErrorMessage = LocalizationManager.GetTermTranslation("Error_" + (int) error.Error);
    }

    /// <summary>
    /// Clears the flag and message but keeps the last error code.
    /// </summary>
    private void ClearPreviousError() {
        HasError = false;
        ErrorMessage = string.Empty;
    }
}
