/*
 * Acts as a persistent singleton facade. Properties forward settings, hints, campaign progress and
 * offline caches to the EvoSaveState loaded in Awake, and account, social and online calls go to a
 * BackendManager on the same object. The store platform handles unlock and linking. Some setters
 * also push changes to the backend, and backend events, registered once in Awake, write server
 * data, versions and chat messages back into the save and into flags that pages poll. Scene
 * changes requested here pass through the loading scene, and quitting waits in Update until the
 * backend reports it has disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.API;
using Facebook.Unity;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Single point of access for the menus and the play space to the save file (EvoSaveState),
/// the backend (BackendManager), the store platform (licence and unlock) and the scene loading.
/// Lives on the first scene's object and is kept across scenes.
/// </summary>
public class PlatformManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake and cleared when that instance is destroyed; it is
    /// null before then.
    /// </summary>
    public static PlatformManager Instance { get; private set; }

    /// <summary>
    /// These names go to SceneManager by name, so each scene must be in the build under this name;
    /// the play space name is also compared in OnSceneLoaded and LoadSceneAsync.
    /// </summary>
    private const string LOADING_SCENE = "Loading";
    private const string MAIN_MENU_SCENE = "MainMenu";
    private const string PLAY_SPACE_SCENE = "PlaySpace";
    private const string CAMPAIGN_MAP_SCENE = "CampaignMap";
    /// <summary>
    /// Compared with TotalDays in ShowReview, so 29.9 days since the last request still counts as
    /// too soon.
    /// </summary>
    private const int REVIEW_INTERVAL_DAYS = 30;

    private EvoSaveState _saveState;
    private BackendManager _backend;
    /// <summary>
    /// Created in Awake as GooglePlayPlatform, which gets this manager, the backend and the save;
    /// Start and the Platform region forward to it.
    /// </summary>
    private Evolution.System.IPlatform _platform;
    /// <summary>
    /// Non-null only while LoadSceneAsync waits on a load; LoadAllowSceneActivation reads and
    /// writes the load through this field.
    /// </summary>
    private AsyncOperation _loadOperation;
    /// <summary>
    /// Set by QuitGame and polled by Update, which quits once the backend disconnect reports done.
    /// </summary>
    private bool _quitting;

    #region Unity Methods

    /// <summary>
    /// A second manager destroys itself and returns before touching any state, so the save is not
    /// loaded again, events are not registered twice and Instance keeps pointing at the first
    /// manager.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // The save is loaded before the backend and platform are set up because the platform
        // constructor and the backend event handlers both use _saveState.
        _saveState = EvoSaveState.Load();
        // Reuses a BackendManager already on this object, or adds one, so the backend lives on
        // this DontDestroyOnLoad object as well.
        _backend = GetComponent<BackendManager>();
        if (_backend == null)
        {
            _backend = gameObject.AddComponent<BackendManager>();
        }
        // Handlers are attached before Start calls LoginToBackendWithPlatform, so login events
        // raised from then on reach OnBackendLogin and OnLinkedAction.
        RegisterBackendEvents();

        _platform = new GooglePlayPlatform(this, _backend, _saveState);
        // Paired with the removal in OnDestroy; a duplicate returns before this line and never
        // subscribes.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// The platform is initialized, then asked to log the backend in with the platform account. The
    /// main menu load starts only when the game began at build index 0; starting in any other scene
    /// keeps that scene.
    /// </summary>
    private void Start()
    {
        _platform.InitializePlatform();
        _platform.LoginToBackendWithPlatform();

        // Started from the first scene of the build: go on to the main menu
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            LoadMainMenu();
        }
    }

    /// <summary>
    /// A duplicate destroyed in Awake also gets here; the check keeps it from clearing Instance,
    /// which still points at the live manager.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }

    /// <summary>
    /// While quitting, DisconnectBackend is called every frame until it returns true. The flag is
    /// reset first, so Application.Quit is requested once.
    /// </summary>
    private void Update()
    {
        if (_quitting && _backend.DisconnectBackend())
        {
            _quitting = false;
            Application.Quit();
        }
    }

    #endregion

    #region Platform

    public bool PlatformUnlocked => _platform.Unlocked;
    /// <summary>
    /// Reset to false when an unlock or restore starts and set true by OnUnlockComplete or by
    /// OnUnlockError, so true only means the attempt ended; PlatformUnlocked tells the outcome.
    /// </summary>
    public bool UnlockActionComplete { get; private set; }
    public bool CanRestoreTransactions => _platform.CanRestoreTransactions;
    public bool IsLinked => _platform.IsLinked;

    public void InitiateGameUnlock()
    {
        UnlockActionComplete = false;
        _platform.InitiateGameUnlock();
    }

    public void RestoreTransactions()
    {
        UnlockActionComplete = false;
        _platform.RestoreTransactions();
    }

    /// <summary>Called by the platform when the game unlock was bought.</summary>
    public void OnUnlockComplete()
    {
        UnlockActionComplete = true;
    }

    /// <summary>Called by the platform when the game unlock failed.</summary>
    public void OnUnlockError()
    {
        UnlockActionComplete = true;
    }

    /// <summary>
    /// Linking uses the account flag LinkedActionComplete, not UnlockActionComplete; in this class
    /// it turns true again only through OnLinkedAction or Logout.
    /// </summary>
    public void LinkToPlatform()
    {
        LinkedActionComplete = false;
        _platform.LinkBackendToPlatform();
    }

    public void UnlinkToPlatform()
    {
        LinkedActionComplete = false;
        _platform.UnlinkBackendToPlatform();
    }

    #endregion

    #region Save State - Profile and Settings

    public int SelectedAvatar => _saveState.SelectedAvatar;
    public int SelectedAvatarColor => _saveState.SelectedAvatarColor;
    /// <summary>
    /// Changing the profile picture or colour uploads avatar data at once; the plain settings below
    /// are only written to the save.
    /// </summary>
    public int ProfilePicture { get => _saveState.ProfilePicture; set { _saveState.ProfilePicture = value; _backend.UpdateAvatarData(); } }
    public int ProfileColor { get => _saveState.ProfileColor; set { _saveState.ProfileColor = value; _backend.UpdateAvatarData(); } }
    public bool AutoUpdateAvatar { get => _saveState.AutoUpdateAvatar; set => _saveState.AutoUpdateAvatar = value; }
    public bool GoldenSpeciesSkin { get => _saveState.GoldenSpeciesSkin; set => _saveState.GoldenSpeciesSkin = value; }
    public bool IsAvatarUnlocked(int avatarIndex) => _saveState.IsAvatarUnlocked(avatarIndex);
    public void UnlockAvatar(int avatarIndex) => _saveState.UnlockAvatar(avatarIndex);
    public List<int> GetRandomAvatars(List<int> selectedAvatars, int numToAdd) => _saveState.GetRandomAvatars(selectedAvatars, numToAdd);

    /// <summary>Sets the species avatar and sends it to the backend.</summary>
    public void UpdateSpeciesAvatar(int avatar, int color)
    {
        // Both values are written before the single UpdateAvatarData call, so one upload carries
        // avatar and colour together.
        _saveState.SelectedAvatar = avatar;
        _saveState.SelectedAvatarColor = color;
        _backend.UpdateAvatarData();
    }

    public float MusicVolume { get => _saveState.MusicVolume; set => _saveState.MusicVolume = value; }
    public float SFXVolume { get => _saveState.SFXVolume; set => _saveState.SFXVolume = value; }
    public float AnimationSpeed { get => _saveState.AnimationSpeed; set => _saveState.AnimationSpeed = value; }
    public AutoZoomProfiles AutoZoom { get => _saveState.AutoZoom; set => _saveState.AutoZoom = value; }
    public bool SingleClickFoodCard { get => _saveState.SingleClickFoodCard; set => _saveState.SingleClickFoodCard = value; }
    public bool DynamicPlantsEnabled { get => _saveState.DynamicPlantsEnabled; set => _saveState.DynamicPlantsEnabled = value; }
    public bool ChatBubbles { get => _saveState.ChatBubbles; set => _saveState.ChatBubbles = value; }
    public bool Onboarded { get => _saveState.Onboarded; set => _saveState.Onboarded = value; }
    public bool MatchmakerDontShow { get => _saveState.MatchmakerDontShow; set => _saveState.MatchmakerDontShow = value; }
    public bool MatchmakerSimulPlaySave { get => _saveState.MatchmakerSimulPlay; set => _saveState.MatchmakerSimulPlay = value; }

    /// <summary>Whether to ask the player for a store review: once the campaign is completed, at most once per interval.</summary>
    public bool ShowReview
    {
        get
        {
            // Reading has a side effect: a true result stamps LastReviewRequested with now.
            // Example: campaign completed and last request 31 days ago gives 31 >= 30, so it
            // returns true and stamps; a second read right after gives 0 < 30 and false.
            if (!_saveState.CampaignCompleted || (DateTime.Now - _saveState.LastReviewRequested).TotalDays < REVIEW_INTERVAL_DAYS)
            {
                return false;
            }
            _saveState.LastReviewRequested = DateTime.Now;
            return true;
        }
    }

    #endregion

    #region Save State - AI Players

    public int AICount => _saveState.AICount;
    public AIDifficulty GetAIDifficulty(int index) => _saveState.GetAIDifficulty(index);
    public AIPersonality GetAIPersonality(int index) => _saveState.GetAIPersonality(index);
    public void AddAI(AIDifficulty difficulty, AIPersonality personality) => _saveState.AddAI(difficulty, personality);
    public void ReplaceAI(int index, AIDifficulty difficulty, AIPersonality personality) => _saveState.ReplaceAI(index, difficulty, personality);
    public void RemoveAI(int index) => _saveState.RemoveAI(index);
    public bool IsAIPersonalityUnlocked(AIPersonality personality) => _saveState.IsAIPersonalityUnlocked(personality);

    #endregion

    #region Save State - Hints

    public int AmbushHint { get => _saveState.AmbushHint; set => _saveState.AmbushHint = value; }
    public int BurrowingHint { get => _saveState.BurrowingHint; set => _saveState.BurrowingHint = value; }
    public int CarnivoreHint { get => _saveState.CarnivoreHint; set => _saveState.CarnivoreHint = value; }
    public int CooperationHint { get => _saveState.CooperationHint; set => _saveState.CooperationHint = value; }
    public int FatTissueHint { get => _saveState.FatTissueHint; set => _saveState.FatTissueHint = value; }
    public int FertileHint { get => _saveState.FertileHint; set => _saveState.FertileHint = value; }
    public int ForagingHint { get => _saveState.ForagingHint; set => _saveState.ForagingHint = value; }
    public int HardShellHint { get => _saveState.HardShellHint; set => _saveState.HardShellHint = value; }
    public int HornsHint { get => _saveState.HornsHint; set => _saveState.HornsHint = value; }
    public int IntelligenceHint { get => _saveState.IntelligenceHint; set => _saveState.IntelligenceHint = value; }
    public int LongNeckHint { get => _saveState.LongNeckHint; set => _saveState.LongNeckHint = value; }
    public int PackHuntingHint { get => _saveState.PackHuntingHint; set => _saveState.PackHuntingHint = value; }
    public int ScavengerHint { get => _saveState.ScavengerHint; set => _saveState.ScavengerHint = value; }
    public int SymbiosisHint { get => _saveState.SymbiosisHint; set => _saveState.SymbiosisHint = value; }
    public int WarningCallHint { get => _saveState.WarningCallHint; set => _saveState.WarningCallHint = value; }

    #endregion

    #region Save State - Saved Games and Campaign

    public string SavedGame { get => _saveState.SavedGame; set => _saveState.SavedGame = value; }
    public bool HasSavedGame => _saveState.HasSavedGame;
    public bool ReloadSavedGame { get => _saveState.ReloadSavedGame; set => _saveState.ReloadSavedGame = value; }
    public string SavedHistory { get => _saveState.SavedHistory; set => _saveState.SavedHistory = value; }
    public string SavedSequence { get => _saveState.SavedSequence; set => _saveState.SavedSequence = value; }
    public int SavedSequenceIndex { get => _saveState.SavedSequenceIndex; set => _saveState.SavedSequenceIndex = value; }
    public bool HasSavedSequence => _saveState.HasSavedSequence;
    // save.bin keeps no sequence type: resuming a saved sequence selects the type its game state names
    public bool ReloadSavedSequence
    {
        get => _saveState.ReloadSavedSequence;
        set
        {
            _saveState.ReloadSavedSequence = value;
            if (value)
            {
                // On false only the flag is stored. On true, SavedSequence is parsed as a
                // GameState with JsonUtility and its SequenceType is cast, so SavedSequence must
                // already hold that game state JSON before the flag is turned on.
                SelectedSequenceType = (EvoSequence.SequenceType)JsonUtility.FromJson<GameState>(SavedSequence).SequenceType;
            }
        }
    }

    /// <summary>
    /// Stored as an int and cast both ways, so the numeric values of EvoSequence.SequenceType are
    /// what persist in the save.
    /// </summary>
    public EvoSequence.SequenceType SelectedSequenceType { get => (EvoSequence.SequenceType)_saveState.SelectedSequenceType; set => _saveState.SelectedSequenceType = (int)value; }
    public int SelectedSequenceIndex { get => _saveState.SelectedSequenceIndex; set => _saveState.SelectedSequenceIndex = value; }
    public int SelectedSequencePart { get => _saveState.SelectedSequencePart; set => _saveState.SelectedSequencePart = value; }
    public Biome SelectedBiome { get => _saveState.SelectedBiome; set => _saveState.SelectedBiome = value; }

    // Campaign progress is sent to the backend on every change (queued by the backend while offline)
    public bool SequenceHardMode { get => _saveState.SequenceHardMode; set { _saveState.SequenceHardMode = value; _backend.UpdateCampaignProgress(); } }
    /// <summary>
    /// Each setter in this group calls UpdateCampaignProgress on its own, so setting three of them
    /// in a row sends three updates.
    /// </summary>
    public int TutorialProgress { get => _saveState.TutorialProgress; set { _saveState.TutorialProgress = value; _backend.UpdateCampaignProgress(); } }
    public int TutorialProgressCached { get => _saveState.TutorialProgressCached; set { _saveState.TutorialProgressCached = value; _backend.UpdateCampaignProgress(); } }
    public bool CampaignCompleted { get => _saveState.CampaignCompleted; set { _saveState.CampaignCompleted = value; _backend.UpdateCampaignProgress(); } }
    /// <summary>
    /// CampaignHardProgress reads and writes the save's CampaignProgress field; the normal track is
    /// TutorialProgress.
    /// </summary>
    public int CampaignHardProgress { get => _saveState.CampaignProgress; set { _saveState.CampaignProgress = value; _backend.UpdateCampaignProgress(); } }
    public int CampaignProgressCached { get => _saveState.CampaignProgressCached; set { _saveState.CampaignProgressCached = value; _backend.UpdateCampaignProgress(); } }
    public bool HardCampaignCompleted { get => _saveState.HardCampaignCompleted; set { _saveState.HardCampaignCompleted = value; _backend.UpdateCampaignProgress(); } }

    // Progress of the campaign being played: normal (tutorial) or hard mode
    public int SelectedCampaignProgress
    {
        // Both branches go through the properties above, so a write here also sends campaign
        // progress. Example: with SequenceHardMode true, setting 5 stores 5 in the save's
        // CampaignProgress; with it false, the 5 goes to TutorialProgress.
        get => SequenceHardMode ? CampaignHardProgress : TutorialProgress;
        set { if (SequenceHardMode) CampaignHardProgress = value; else TutorialProgress = value; }
    }
    /// <summary>
    /// Read-only: the cached and completed values follow the same hard-mode switch but are set
    /// through their own properties.
    /// </summary>
    public int SelectedCampaignProgressCached => SequenceHardMode ? CampaignProgressCached : TutorialProgressCached;
    public bool SelectedCampaignCompleted => SequenceHardMode ? HardCampaignCompleted : CampaignCompleted;

    #endregion

    #region Save State - News and Offline Caches

    public List<int> ReadNews => _saveState.ReadNews;
    public void MarkAsReadNews(int id) => _saveState.MarkAsReadNews(id);

    /// <summary>
    /// These flags and caches are plain save fields; of them, this class reads only
    /// OfflineDisplayName and DisplayNameCache, in PlayerAlias.
    /// </summary>
    public bool OfflineDisplayName { get => _saveState.OfflineDisplayName; set => _saveState.OfflineDisplayName = value; }
    public string OfflineDisplayNameCache { get => _saveState.DisplayNameCache; set => _saveState.DisplayNameCache = value; }
    public bool OfflineEmail { get => _saveState.OfflineEmail; set => _saveState.OfflineEmail = value; }
    public string OfflineEmailCache { get => _saveState.EmailCache; set => _saveState.EmailCache = value; }
    public bool OfflineAvatar { get => _saveState.OfflineAvatar; set => _saveState.OfflineAvatar = value; }
    public bool OfflineCamapign { get => _saveState.OfflineCampaign; set => _saveState.OfflineCampaign = value; }
    /// <summary>
    /// OfflineCampaignCache maps to the save's CampaignOnboarded field, and OfflineCamapign maps to
    /// the save's OfflineCampaign.
    /// </summary>
    public bool OfflineCampaignCache { get => _saveState.CampaignOnboarded; set => _saveState.CampaignOnboarded = value; }
    public bool OfflineCreature { get => _saveState.OfflineCreature; set => _saveState.OfflineCreature = value; }
    public string OfflineCreatureCache { get => _saveState.CreatureCache; set => _saveState.CreatureCache = value; }
    public bool OfflineMute { get => _saveState.OfflineMute; set => _saveState.OfflineMute = value; }
    public List<string> OfflineMuteCache => _saveState.OfflineMuteCache;
    public bool OfflineAddFriend { get => _saveState.OfflineAddFriend; set => _saveState.OfflineAddFriend = value; }
    public List<string> OfflineAddFriendCache => _saveState.OfflineAddFriendCache;
    public bool OfflineRemoveFriend { get => _saveState.OfflineRemoveFriend; set => _saveState.OfflineRemoveFriend = value; }
    public List<string> OfflineRemoveFriendCache => _saveState.OfflineRemoveFriendCache;
    public bool OfflineRanking { get => _saveState.OfflineRanking; set => _saveState.OfflineRanking = value; }
    public List<GameResultState> OfflineGamesCache => _saveState.OfflineGamesCache;
    public int OfflineRankingCache { get => _saveState.OfflineRankingCache; set => _saveState.OfflineRankingCache = value; }
    public int OfflinePointsCache { get => _saveState.OfflinePointsCache; set => _saveState.OfflinePointsCache = value; }

    #endregion

    #region Backend - Session and Statistics

    public bool Online => _backend.Online;
    public bool IsLoggedIn => _backend.IsLoggedIn;
    public bool OutOfDate => _backend.OutOfDate;
    public bool HasError => _backend.HasError;
    public string ErrorMessage => _backend.ErrorMessage;
    public PlayFabErrorCode ErrorCode => _backend.PlayFabErrorCode;
    public string MyPlayFabID => _backend.MyPlayFabID;
    public int Postcard => _backend.Postcard;
    public int TwoPlayerCards => _backend.TwoPlayerCards;
    public bool CreatureCreatorEnabled => _backend.CreatureCreatorEnabled;

    public int MaxRankingBeginner => _backend.MaxRankingBeginner;
    public int MaxRankingIntermediate => _backend.MaxRankingIntermediate;
    public int MaxRankingAdvanced => _backend.MaxRankingAdvanced;
    public int MaxRankingSingle => _backend.MaxRankingSingle;
    public int MaxRankingLose => _backend.MaxRankingLose;
    public int MaxRankingTotal => _backend.MaxRankingTotal;
    public int PointsToRank => _backend.PointsToRank;
    public int StatRanking => _backend.StatRanking;
    public int StatPoints => _backend.StatPoints;
    public int StatWinStreak => _backend.StatWinStreak;
    public int StatWinsTotal => _backend.StatWinsTotal;
    public int StatGamesFinished => _backend.StatGamesFinished;
    public int StatGamesTotal => _backend.StatGamesTotal;
    public int StatMPCurrency => _backend.StatMPCurrency;
    public float StatMPTime => _backend.StatMPTime;

    public string PaywallPrice => _backend.PaywallPrice;
    public string PaywallRegular => _backend.PaywallRegular;
    public string PaywallSale => _backend.PaywallSale;
    public bool PaywallSaleActive => _backend.PaywallSaleActive;

    public void OnRegisterSPGame(GameResultState resultState) => _backend.OnRegisterSPGame(resultState);
    public CreatureCreatorDatabase GetCreatureCreatorDatabase() => _backend.CreatureCreatorDatabase;
    public void UpdateCreatureCreatorUnlockData() => _backend.UpdateCreatureCreatorUnlockData();

    #endregion

    #region Backend - Account

    /// <summary>Whether an account action (login, logout, credentials, recovery mail, link, unlink) has just ended: the pages
    /// polling it see it in the frame it ends and the next one, so that a later dialog does not take it for its own.</summary>
    public bool LinkedActionComplete
    {
        // True in the frame the action ended and in the one after. Example: set at frame 100, it
        // reads true at 100 and 101 and false from 102.
        get => Time.frameCount - _linkedActionFrame <= 1;
        // Clearing stores int.MinValue / 2, not int.MinValue, so frameCount minus it stays
        // positive; with int.MinValue the subtraction would wrap negative and read as true.
        private set => _linkedActionFrame = value ? Time.frameCount : int.MinValue / 2;
    }
    /// <summary>
    /// Starts cleared, so no action reads as complete before the first one ends.
    /// </summary>
    private int _linkedActionFrame = int.MinValue / 2;
    /// <summary>
    /// Cleared whenever PlayerAlias or Email is set and set true by OnUserInformationUpdated; it is
    /// false from startup until that event.
    /// </summary>
    public bool UserInformationComplete { get; private set; }
    /// <summary>
    /// False for a logged-in account whose Email is null or empty.
    /// </summary>
    public bool CanLogout => IsLoggedIn && !string.IsNullOrEmpty(Email);
    public bool CanLinkToFacebook => FB.IsInitialized;
    public bool HasLinkToFacebook => _backend.HasLinkToFacebook;
    public bool HasLinkToSteam => _backend.HasLinkToSteam;
    public bool HasLinkToIOS => _backend.HasLinkToIOS;

    /// <summary>Display name; a name changed while offline shows until the backend has it.</summary>
    public string PlayerAlias
    {
        // While OfflineDisplayName is set, the cached name is shown; otherwise Photon's player
        // name. The setter clears UserInformationComplete and does not write the cache itself.
        get => _saveState.OfflineDisplayName ? _saveState.DisplayNameCache : PhotonNetwork.playerName;
        set { UserInformationComplete = false; _backend.UpdateDisplayName(value); }
    }

    public string Email
    {
        // The address is read from the backend, not from the save; setting it clears
        // UserInformationComplete until OnUserInformationUpdated fires.
        get => _backend.ContactEmail;
        set { UserInformationComplete = false; _backend.UpdateEmail(value); }
    }

    /// <summary>
    /// Login and registration do not clear LinkedActionComplete; the OnLogin and OnLoginSilent
    /// events set it through OnLinkedAction.
    /// </summary>
    public void Login(string email, string password) => _backend.Login(email, password);
    public void RegisterUser(string name, string email, string password) => _backend.RegisterUser(name, email, password);

    /// <summary>
    /// Unlike the other account actions, completion is marked right after the call, without waiting
    /// for a backend event, so pollers see it in this frame and the next.
    /// </summary>
    public void Logout()
    {
        _backend.Logout();
        LinkedActionComplete = true;
    }

    /// <summary>
    /// Each account action below clears the flag first and waits for one of the backend events
    /// registered to OnLinkedAction to set it; if none fires, the flag stays false.
    /// </summary>
    public void AddCredentials(string email, string password)
    {
        LinkedActionComplete = false;
        _backend.AddCredentials(email, password);
    }

    public void SendAccountRecoveryEmail()
    {
        LinkedActionComplete = false;
        _backend.SendAccountRecoveryEmail();
    }

    public void SendAccountRecoveryEmail(string email)
    {
        LinkedActionComplete = false;
        _backend.SendAccountRecoveryEmail(email);
    }

    public void LinkFacebook()
    {
        LinkedActionComplete = false;
        _backend.LinkFacebook();
    }

    public void UnlinkFacebook()
    {
        LinkedActionComplete = false;
        _backend.UnlinkFacebook();
    }

    public void UnlinkSteam()
    {
        LinkedActionComplete = false;
        _backend.UnlinkSteamAccount();
    }

    public void UnlinkiOS()
    {
        LinkedActionComplete = false;
        _backend.UnlinkiOSDeviceID();
    }

    public void UnlinkAndroid()
    {
        LinkedActionComplete = false;
        _backend.UnlinkAndroidDeviceID();
    }

    #endregion

    #region Backend - Social

    public List<PlayFabFriend> Friends => _backend.Friends;
    public PlayFabFriend FoundPlayer => _backend.FoundPlayer;
    public PlayFabMailboxes Mailbox => _backend.Mailbox;
    public List<PlayFabNewsItem> NewsItems => _backend.NewsItems;
    public List<string> MuteList => _backend.MuteList;

    public void FindFriend(string searchName) => _backend.FindFriend(searchName);
    public void AddFriend(string playFabID) => _backend.AddFriend(playFabID);
    public void RemoveFriend(string playFabID) => _backend.RemoveFriend(playFabID);
    public void MutePlayer(string playFabID, bool mute) => _backend.MutePlayer(playFabID, mute);
    public void GetMessages(string playFabID) => _backend.GetMessages(playFabID);
    public List<PlayFabMessage> GetInbox(string playFabID) => _backend.GetInbox(playFabID);
    public void SendPrivateMessage(string playFabID, string message) => _backend.SendPrivateMessage(playFabID, message);

    #endregion

    #region Backend - Online Play

    public bool IsInGame => _backend.IsInGame;
    public bool IsHost => _backend.IsHost;
    public bool InMatchmaker => _backend.InMatchmaker;
    public bool InPrivateGame => _backend.InPrivateGame;
    public bool HasActiveGame => _backend.HasActiveGame;
    public bool HasMatchStarted => _backend.HasMatchStarted;
    public bool HasGameStarted => _backend.HasGameStarted;
    public float TimeToStart => _backend.TimeToStart;
    public int PlayersInRoom => _backend.PlayersInRoom;
    public List<string> MatchIDs => _backend.MatchIDs;
    public List<string> MatchNames => _backend.MatchNames;
    public List<int> MatchAvatars => _backend.MatchAvatars;
    public List<int> MatchColors => _backend.MatchColors;
    public PlayFabInvitation CurrentInvitation => _backend.CurrentInvitation;
    public PlayFabInvitation AcceptedInvitation => _backend.AcceptedInvitation;
    public List<string> DeclinedInvitations => _backend.DeclinedInvitations;
    public int OptionTurnTime => _backend.OptionTurnTime;
    public bool OptionsSimulPlay => _backend.OptionsSimulPlay;
    public int OptionsBiome => _backend.OptionsBiome;

    /// <summary>
    /// Set only by OnConnectServer: true after a failed connection, false again after a successful
    /// one.
    /// </summary>
    public bool LostConnection { get; private set; }
    /// <summary>
    /// Written on every LoadMainMenu call from its argument, so ExitToMainMenu and the startup load
    /// always clear it.
    /// </summary>
    public bool GoToMatchmaker { get; private set; }
    /// <summary>
    /// LoadPlaySpace sets both together; BGMatchmakerEnabled also keeps LoadSceneAsync from
    /// activating the scene on its own.
    /// </summary>
    public bool BGMatchmakerEnabled { get; set; }
    public bool BGMatchmakerSelected { get; set; }

    /// <summary>Messages of the game chat received since the UI last cleared them.</summary>
    public List<string> GameMessages { get; } = new List<string>();
    /// <summary>
    /// Filled by OnGameMessage in the same order as GameMessages, so an index pairs a sender with a
    /// message when the backend passes lists of equal length.
    /// </summary>
    public List<string> GameMessageSenders { get; } = new List<string>();

    public void FindMatch() => _backend.FindMatch();
    public void StartMatch() => _backend.StartMatch();
    public void LeaveMatch() => _backend.LeaveMatch();
    public void RejoinGame() => _backend.RejoinGame();
    public void RejectRejoinRequest() => _backend.RejectRejoinRequest();
    public void SendPrivateGameInvite(List<string> friends) => _backend.SendPrivateGameInvite(friends);
    public void AcceptInvitation() => _backend.AcceptInvitation();
    public void DeclineInvitation() => _backend.DeclineInvitation();
    public void SendGameMessage(string message) => _backend.SendGameMessage(message);
    public void GetPreviousGameMessages(out List<string> senders, out List<string> messages) => _backend.GetPreviousGameMessages(out senders, out messages);
    public void EnableBackendGameEvents() => _backend.EnableLocalEvents();

    /// <summary>Stores the options of the private game the player hosts.</summary>
    public void SetCustomPlayerSettings(int turnTime, bool simulPlay, bool ksCards, bool climate, int biome, int challenge)
    {
        // Each option is turned into a string with ToString under a BackendManager key, so bools
        // go out as True or False and ints as decimal digits; reading them back needs matching
        // parsing.
        _backend.UpdatePlayerData(new Dictionary<string, string>
        {
            { BackendManager.CUSTOM_TURN_TIME, turnTime.ToString() },
            { BackendManager.CUSTOM_SIMUL_PLAY, simulPlay.ToString() },
            { BackendManager.CUSTOM_KS_CARDS, ksCards.ToString() },
            { BackendManager.CUSTOM_CLIMATE, climate.ToString() },
            { BackendManager.CUSTOM_BIOME, biome.ToString() },
            { BackendManager.CUSTOM_CHALLENGE, challenge.ToString() }
        });
    }

    #endregion

    #region Game Session

    /// <summary>Challenge to play in the next game; cleared when the game is set up.</summary>
    public ChallengeState CurrentChallenge { get; set; }
    /// <summary>
    /// These values live on the persistent object and so carry over between scenes; nothing in this
    /// class resets them.
    /// </summary>
    public Dictionary<string, object> AISimulationData { get; } = new Dictionary<string, object>();
    public int SimulationsRun { get; set; }
    public int MaxNumberOfSimulations { get; set; }

    #endregion

    #region Scenes

    /// <summary>
    /// Set to 0 when a load starts, follows the async operation's progress while it runs, and set
    /// to 1 once the scene is loaded.
    /// </summary>
    public float LoadProgress { get; private set; }

    /// <summary>Whether the scene being loaded may be shown; the loading screen sets it when the player continues.</summary>
    public bool LoadAllowSceneActivation
    {
        // Reads false and ignores writes when no load is in progress, so the loading screen can
        // set it at any time.
        get => _loadOperation != null && _loadOperation.allowSceneActivation;
        set { if (_loadOperation != null) _loadOperation.allowSceneActivation = value; }
    }

    public void LoadMainMenu(bool goToMatchmaker = false)
    {
        GoToMatchmaker = goToMatchmaker;
        LoadThroughLoadingScene(MAIN_MENU_SCENE);
    }

    public void LoadCampaignMap()
    {
        LoadThroughLoadingScene(CAMPAIGN_MAP_SCENE);
    }

    public void LoadPlaySpace()
    {
        // A game started while the matchmaker searches (play vs AI instead): the search goes on in the play space
        BGMatchmakerEnabled = BGMatchmakerSelected = InMatchmaker && !HasMatchStarted;
        LoadThroughLoadingScene(PLAY_SPACE_SCENE);
    }

    public void ReloadPlaySpace()
    {
        LoadPlaySpace();
    }

    /// <summary>Leaves the online game being played, if any, and goes back to the main menu.</summary>
    public void ExitToMainMenu()
    {
        // Only an online game is left before the load; offline play goes straight to the menu
        // load.
        if (IsInGame)
        {
            _backend.LeaveMatch();
        }
        LoadMainMenu();
    }

    /// <summary>Disconnects from the backend (leaving the online game first), then quits.</summary>
    public void QuitGame()
    {
        // Only the flag is raised here; the disconnect and Application.Quit happen in later Update
        // calls, so the app runs at least until the next Update.
        _quitting = true;
    }

    /// <summary>
    /// The loading scene is shown first while the target loads; the coroutine runs on this
    /// persistent object and so survives that scene change.
    /// </summary>
    private void LoadThroughLoadingScene(string sceneName)
    {
        LoadProgress = 0f;
        SceneManager.LoadScene(LOADING_SCENE);
        StartCoroutine(LoadSceneAsync(sceneName));
    }

    // A new play scene starts a new game: the previous game's state is cleared
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Runs for every loaded scene, the loading scene and menus included; only the play space
        // resets IsGameInitialized, and it reads EvoManager.Instance, which must exist by then.
        if (scene.name == PLAY_SPACE_SCENE)
        {
            Evo.EvoManager.Instance.IsGameInitialized = false;
        }
    }

    private IEnumerator LoadSceneAsync(string sceneName)
    {
        // Waits one frame because SceneManager.LoadScene completes on the next frame, so the
        // loading scene is active before the target starts loading.
        yield return null;

        _loadOperation = SceneManager.LoadSceneAsync(sceneName);
        // The loading screen lets the player continue, except in an online game
        _loadOperation.allowSceneActivation = IsInGame && !BGMatchmakerEnabled;
        // With activation off, Unity holds the load at progress 0.9 and isDone stays false, so
        // this loop waits until the loading screen sets LoadAllowSceneActivation. Example: in an
        // online game without the background matchmaker, true && !false gives true and the scene
        // switches as soon as it is ready.
        while (!_loadOperation.isDone)
        {
            LoadProgress = _loadOperation.progress;
            yield return null;
        }
        // Cleared after completion so LoadAllowSceneActivation reads false between loads.
        _loadOperation = null;
        LoadProgress = 1f;

        // For an online play space, the backend is told the client is ready only after the scene
        // is fully active.
        if (sceneName == PLAY_SPACE_SCENE && IsInGame)
        {
            _backend.ClientReadyForGame();
        }
    }

    #endregion

    #region Backend Events

    /// <summary>
    /// Called once, from Awake. Each login event feeds two handlers, one requesting player data and
    /// one marking the account action complete; the other account events feed only OnLinkedAction.
    /// </summary>
    private void RegisterBackendEvents()
    {
        _backend.OnLogin += OnBackendLogin;
        _backend.OnLoginSilent += OnBackendLogin;
        _backend.OnLogin += OnLinkedAction;
        _backend.OnLoginSilent += OnLinkedAction;
        _backend.OnCredentialsGiven += OnLinkedAction;
        _backend.OnEmailRecoverySent += OnLinkedAction;
        _backend.OnLinkedAccount += OnLinkedAction;
        _backend.OnUnlinkedAccount += OnLinkedAction;
        _backend.OnUserInformationUpdated += OnUserInformationUpdated;
        _backend.OnRetrievedUserData += OnRetrievedUserData;
        _backend.OnUserDataUploaded += OnUserDataUploaded;
        _backend.OnWeeklyChallengeUpdated += OnWeeklyChallengeUpdated;
        _backend.OnConnectServer += OnConnectServer;
        _backend.OnGameMessage += OnGameMessage;
    }

    private void OnBackendLogin()
    {
        // Passes the save's DataVersion with the request; OnRetrievedUserData hands the server's
        // version and data to the save for reconciling.
        _backend.RequestPlayerData(_saveState.DataVersion);
    }

    private void OnLinkedAction()
    {
        LinkedActionComplete = true;
    }

    private void OnUserInformationUpdated()
    {
        UserInformationComplete = true;
    }

    private void OnRetrievedUserData(long version, Dictionary<string, string> userData)
    {
        // The backend's long version is cast to uint to match the save's DataVersion.
        _saveState.ReconcileSaveFileWithServer((uint)version, userData);
    }

    private void OnUserDataUploaded(long version)
    {
        // Keeping the uploaded version means the next OnBackendLogin request sends it.
        _saveState.DataVersion = (uint)version;
    }

    private void OnWeeklyChallengeUpdated(DateTime lastUpdate, ChallengeState challenge)
    {
        _saveState.LastChallengeUpdate = lastUpdate;
        _saveState.WeeklyChallenge = challenge;
    }

    private void OnConnectServer(bool successful)
    {
        // Overwritten on every connection result, so a later successful connect clears an earlier
        // loss.
        LostConnection = !successful;
    }

    private void OnGameMessage(List<string> senders, List<string> messages)
    {
        // Appended with AddRange, not replaced, so messages from several events build up in
        // arrival order until a reader clears the lists.
        GameMessageSenders.AddRange(senders);
        GameMessages.AddRange(messages);
    }

    #endregion
}
