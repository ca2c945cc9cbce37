using Evo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Core.API
{
    /// <summary>
    /// Evo's save state
    /// </summary>

    [Serializable]
    public class EvoSaveState
    {
        #region Versioning

        /// <summary>
        /// Current version of this save file
        /// </summary>
        int _version;

        string _backendUsername;
        string _backendPassword;
        bool _hasLinkedAccount;

        /// <summary>
        /// Current version of the backend database sync block
        /// </summary>
        uint _dataVersion;

        /// <summary>
        /// Runs only through Create. BinaryFormatter builds loaded objects without calling
        /// constructors or field initializers, so anything set here or in an initializer is missing
        /// from loaded saves until ReconcileExistingSaveFile fills it in.
        /// </summary>
        EvoSaveState()
        {
            InitializeAIPersonalities();
            InitializeAvatarSelection();
        }

        /// <summary>
        /// Upgrades the data of save files written by older versions
        /// </summary>
        void ReconcileFileVersion()
        {
            // Overwrite previous version seasonal and campaign info if upgrading
            if (_version < CURRENT_VERSION)
            {
                // Any rise in CURRENT_VERSION wipes ranking, points, avatar choice and unlocked
                // avatars. Files already at CURRENT_VERSION skip this block.
                _ranking = EvoSaveState.MAX_RANKING;
                _points = 0;
                _selectedAvatar = 0;

                _savedSequenceIndex = -1;

                // Clearing and then re-adding leaves avatar 0 as the only unlocked one, which
                // matches the reset _selectedAvatar.
                _unlockedAvatars.Clear();
                InitializeAvatarSelection();
            }

            // The steps below test the version the file was written with. A new save starts at
            // version 0, so it takes every step, and that is how its defaults get set.
            if (_version < 10)
            {
                // This is a faux-reset for the tutorial and campaign tracking
                if (_tutorialProgress >= 4)
                {
                    // Progress above 4 is pulled back to 4, and lower progress is kept. Campaign
                    // progress is set to 4 either way.
                    _tutorialProgress = 4;
                }

                _campaignProgress = 4;

                // Reset all hints due to massive overhaul of tutorial
                _tutorial4Hint = 0;
                _tutorial5Hint = 0;
                _tutorial6Hint = 0;
                _tutorial7Hint = 0;
                _tutorial8Hint = 0;
            }
            else if (_version < 9 && _version >= 3)
            {
                _tutorialProgress = _alphaProgress; //copy over alpha progress
            }
            //old save state: starts at 1 cause assume you opened app once in campaign.
            else if (_version < 3)
            {
                _tutorialProgress = 1;
            }

            if (_version < 8)
            {
                // Saves older than version 8 get chat bubbles turned on.
                _chatBubbles = true;
            }

            if (_version < 6)
            {
                // Screen diagonal in inches. Example: 1920x1080 at 400 dpi gives 4.8 by 2.7 inches
                // and a diagonal of about 5.5. That is under MAX_PHONE_SIZE, so PhoneLandscape is
                // chosen. A dpi of 0 divides to infinity or NaN, and the comparison then selects
                // LowResPC.
                float widthInches = (float)Screen.width / (float)Screen.dpi;
                float heightInches = (float)Screen.height / (float)Screen.dpi;
                float sizeInches = Mathf.Sqrt(Mathf.Pow(widthInches, 2) + Mathf.Pow(heightInches, 2));
                _autoZoom = (sizeInches < MAX_PHONE_SIZE) ? AutoZoomProfiles.PhoneLandscape : AutoZoomProfiles.LowResPC;
            }

            if (_version < 5)
            {
                // Defaults for saves older than version 5.
                _singleClickFoodCard = false;
                _dynamicPlantsEnabled = true;
            }

            // version 4 was the version that introduced the new audio system
            if (_version < 4)
            {
                // These go through the setters, so each one writes the file straight away, before
                // _version is updated.
                MusicVolume = DEFAULT_VOLUME;
                SFXVolume = DEFAULT_VOLUME;
            }

            // transition to multiple personality AIs for every player
            if (_version < 2)
            {
                // Keeps the number of AI seats but makes every seat Balanced, the only personality
                // left in the unlocked list here.
                _unlockedPersonalities.Clear();
                _unlockedPersonalities.Add(AIPersonality.Balanced);
                int aiCount = _selectedPersonalities.Count;
                _selectedPersonalities.Clear();
                for (int i = 0; i < aiCount; i++)
                {
                    _selectedPersonalities.Add(AIPersonality.Balanced);
                }
            }

        }
        #endregion

        #region Backend Data

        /// <summary>
        /// Setting this writes the file at once. ReconcileSaveFileWithServer bypasses this setter
        /// and saves once, after all keys are applied.
        /// </summary>
        public uint DataVersion { get { return _dataVersion; } set { _dataVersion = value; Save(); } }

        /// <summary>
        /// Reconciles the save file with the server
        /// This needs to be called explictly because of timing. The client has to log in
        /// to the server in order to check that it's save file is up to date. Synchronization
        /// after that time is assumed and not checked.
        /// </summary>
        public void ReconcileSaveFileWithServer(uint version, Dictionary<string, string> updateData)
        {
            // Only a strictly newer block is applied, so re-sending the same version does nothing.
            // _dataVersion is raised before parsing. int.Parse throws on non-numeric values, which
            // leaves the earlier keys applied in memory but not saved.
            if (version > _dataVersion)
            {
                _dataVersion = version;

                foreach (var datum in updateData)
                {
                    // Keys not listed here are ignored.
                    switch (datum.Key)
                    {
                        case "badge_avatar":
                            int avatar = int.Parse(datum.Value);
                            // An avatar that is out of range or not unlocked locally falls back to
                            // avatar 0, the one unlocked by default.
                            if (avatar > MAX_RANKING || !IsAvatarUnlocked(avatar))
                            {
                                _selectedAvatar = 0; // reset to default in case this is a bad pick
                            }
                            else
                            {
                                _selectedAvatar = avatar;
                            }
                            break;
                        case "badge_avatar_color":
                            _selectedColor = int.Parse(datum.Value);
                            break;
                        case "profile_picture":
                            _profilePicture = int.Parse(datum.Value);
                            break;
                        case "profile_color":
                            _profileColor = int.Parse(datum.Value);
                            break;
                        // Tutorial
                        case "campaign_progress_n":
                            int progress = int.Parse(datum.Value);
                            // Values of 3 or less are ignored. Any larger value replaces local
                            // progress, even when it is lower than the local value.
                            if (progress > 3)
                            {
                                _tutorialProgress = progress;
                            }
                            break;
                        case "campaign_progress_nc":
                            _tutorialProgressCached = int.Parse(datum.Value);
                            break;
                        case "campaign_progress_nd":
                            // Only "true" in any letter case counts. Every other string, including
                            // "1", gives false.
                            _campaignCompleted = datum.Value.ToLowerInvariant().Equals("true");
                            break;
                        // Campaign
                        case "campaign_enabled_h":
                            _sequenceHardMode = datum.Value.ToLowerInvariant().Equals("true");
                            break;
                        case "campaign_progress_h":
                            int hardProgress = int.Parse(datum.Value);
                            // Same rule as normal progress: 3 or below is ignored.
                            if (hardProgress > 3)
                            {
                                _campaignProgress = hardProgress;
                            }
                            break;
                        case "campaign_progress_hc":
                            _campaignProgressCached = int.Parse(datum.Value);
                            break;
                        case "campaign_progress_hd":
                            _hardCompleted = datum.Value.ToLowerInvariant().Equals("true");
                            break;
                    }
                }

                // Persist
                Save();
            }
        }
        #endregion

        #region Audio
        /// <summary>
        /// Stored as given; the 0-1 range is not enforced here.
        /// </summary>
        private float _musicVolume;
        private float _sfxVolume;

        /// <summary>
        /// Value from 0-1 on how loud the music should play
        /// </summary>
        public float MusicVolume { get { return _musicVolume; } set { _musicVolume = value; Save(); } }

        /// <summary>
        /// Value from 0-1 on how loud the SFX should play
        /// </summary>
        public float SFXVolume { get { return _sfxVolume; } set { _sfxVolume = value; Save(); } }

        #endregion

        #region Accessibility

        float _animationSpeed;
        int _resolutionWidth;
        int _resolutionHeight;
        bool _resolutionFullScreen;
        AutoZoomProfiles _autoZoom;
        bool _singleClickFoodCard;
        bool _dynamicPlantsEnabled;
        bool _chatBubbles;

        /// <summary>
        /// The current player's animation speed for sequenced animations
        /// </summary>
        public float AnimationSpeed { get { return _animationSpeed; } set { _animationSpeed = value; Save(); } }

        /// <summary>
        /// Current setting for the automatic zoom-in on the player's species
        /// </summary>
        public AutoZoomProfiles AutoZoom { get { return _autoZoom; } set { _autoZoom = value; Save(); } }

        /// <summary>
        ///  Whether or not food cards give the player 1 food when they click on them
        /// </summary>
        public bool SingleClickFoodCard { get { return _singleClickFoodCard; } set { _singleClickFoodCard = value; Save(); } }

        /// <summary>
        /// Whether or not to use the dynamic plant-back buildup animation
        /// </summary>
        public bool DynamicPlantsEnabled { get { return _dynamicPlantsEnabled; } set { _dynamicPlantsEnabled = value; Save(); } }

        /// <summary>
        /// Whether or not text chat will display in chat bubbles
        /// </summary>
        public bool ChatBubbles { get { return _chatBubbles; } set { _chatBubbles = value; Save(); } }

        #endregion

        #region Hand of AI Play
        bool _aiPlaysFaceUp;

        /// <summary>
        /// Whether the AI plays its hand face up
        /// </summary>
        public bool AIPlaysFaceUp { get { return _aiPlaysFaceUp; } set { _aiPlaysFaceUp = value; Save(); } }
        #endregion 

        #region Online

        /// <summary>
        /// Whether the player has been onboarded before.
        /// </summary>
        bool _onboarded;

        /// <summary>
        /// Whether the player has been onboarded before.
        /// </summary>
        public bool Onboarded { get { return _onboarded; } set { _onboarded = value; Save(); } }

        /// <summary>
        /// Whether the player has seen the MP Beta screen
        /// </summary>
        bool _mpBetaScreen;
        public bool MPBetaScreen { get { return _mpBetaScreen; } set { _mpBetaScreen = value; Save(); } }

        /// <summary>
        /// Whether the player is able to play 2 games at a time in online matchmaking
        /// </summary>
        bool _matchmakerSimulPlay;

        /// <summary>
        /// Whether the user can play two games at a time
        /// </summary>
        public bool MatchmakerSimulPlay { get { return _matchmakerSimulPlay; } set { _matchmakerSimulPlay = value; Save(); } }

        /// <summary>
        /// Whether the user does not want to see the matchmaking season banner again
        /// </summary>
        bool _matchmakerDontShow;

        /// <summary>
        /// Whether the user does not want to see the matchmaking season banner again
        /// </summary>
        public bool MatchmakerDontShow { get { return _matchmakerDontShow; } set { _matchmakerDontShow = value; Save(); } }

        /// <summary>
        /// Time the player last requested review from the app store
        /// </summary>
        DateTime _lastReviewRequested;
        public DateTime LastReviewRequested { get { return _lastReviewRequested; } set { _lastReviewRequested = value; Save(); } }
        #endregion

        #region Single Player
        /// <summary>
        /// These ints are widened to float when assigned, so both defaults are 1.0.
        /// </summary>
        private const int DEFAULT_ANIMATION_SPEED = 1;
        private const int DEFAULT_VOLUME = 1;
        private const int MAX_AI_PLAYERS = 3;
        /// <summary>
        /// Max physical size that the game will consider being a phone and use auto-zoom on
        /// This is used to help determine whether the game was last played on PC or Phone for low-res adjustments
        /// (phones from 2013 might be as large as 6 inches. Let's give extra wiggle room for future phones and
        /// tiny tablets.</summary>
        const float MAX_PHONE_SIZE = 6.5f;
        /// <summary>
        /// NonSerialized fields are not written to disk. After a load they are back at their type
        /// defaults, and their setters do not call Save.
        /// </summary>
        [NonSerialized]
        bool _reloadSavedGame;
        [NonSerialized]
        bool _reloadSavedSequence;
        [NonSerialized]
        int _selectedSequenceType;
        [NonSerialized]
        int _selectedSequenceIndex;
        [NonSerialized]
        int _selectedSequencePart;
        [NonSerialized]
        Biome _selectedBiome;
        bool _sequenceHardMode;

        /// <summary>
        /// Raise this when adding an upgrade step to ReconcileFileVersion. Raising it also triggers
        /// the reset of ranking, points and avatars there.
        /// </summary>
        const int CURRENT_VERSION = 12;

        public bool ReloadSavedGame { get { return _reloadSavedGame; } set { _reloadSavedGame = value; } }
        public bool ReloadSavedSequence { get { return _reloadSavedSequence; } set { _reloadSavedSequence = value; } }
        /// <summary>
        /// Current type of tutorial sequence the player is in (campaign, challenge)
        /// </summary>
        public int SelectedSequenceType { get { return _selectedSequenceType; } set { _selectedSequenceType = value; } }
        public int SelectedSequenceIndex { get { return _selectedSequenceIndex; } set { _selectedSequenceIndex = value; } }
        public int SelectedSequencePart { get { return _selectedSequencePart; } set { _selectedSequencePart = value; } }
        public Biome SelectedBiome { get { return _selectedBiome; } set { _selectedBiome = value; } }

        /// <summary>
        /// Whether the campaign is played in hard mode
        /// </summary>
        public bool SequenceHardMode { get { return _sequenceHardMode; } set { _sequenceHardMode = value; Save(); } }

        /// <summary>
        /// Last tutorial sequence progress stored on the backend
        /// </summary>
        int _tutorialProgressCached;
        /// <summary>
        /// Tutorial sequence progress cached for UI purposes
        /// </summary>
        public int TutorialProgressCached { get { return _tutorialProgressCached; } set { _tutorialProgressCached = value; Save(); } }
        /// <summary>
        /// Last campaign sequence progress stored on the backend
        /// </summary>
        int _campaignProgressCached;
        /// <summary>
        /// Campaign sequence progress cached for UI purposes
        /// </summary>
        public int CampaignProgressCached { get { return _campaignProgressCached; } set { _campaignProgressCached = value; Save(); } }

        /// <summary>
        /// Index of the furthest unlocked tutorial
        /// </summary>
        int _tutorialProgress = 0;
        public int TutorialProgress { get { return _tutorialProgress; } set { _tutorialProgress = value; Save(); } }

        /// <summary>
        /// Tutorial progress from older save files
        /// </summary>
        int _alphaProgress;
        /// <summary>
        /// Always reads 0 and ignores writes; the stored _alphaProgress is not exposed here.
        /// </summary>
        public int AlphaProgress { get { return 0; } set { } }

        /// <summary>
        /// Whether the tutorial has been completed
        /// </summary>
        bool _campaignCompleted;
        public bool CampaignCompleted { get { return _campaignCompleted; } set { _campaignCompleted = value; Save(); } }

        bool _campaignOnboarded;
        public bool CampaignOnboarded { get { return _campaignOnboarded; } set { _campaignOnboarded = value; Save(); } }

        bool _campaignFinished;
        public bool CampaignFinished { get { return _campaignFinished; } set { _campaignFinished = value; Save(); } }

        /// <summary>
        /// Index of the furthest unlocked campaign chapter
        /// </summary>
        int _campaignProgress = 0;
        public int CampaignProgress { get { return _campaignProgress; } set { _campaignProgress = value; Save(); } }

        /// <summary>
        /// Whether the campaign hard mode is completed
        /// </summary>
        bool _hardCompleted;
        public bool HardCampaignCompleted { get { return _hardCompleted; } set { _hardCompleted = value; Save(); } }

        /// <summary>
        /// Current ranking a player has earned after winning x number of seasons
        /// </summary>
        int _ranking;
        /// <summary>
        /// These thresholds are compared against _tutorialProgress in IsAIPersonalityUnlocked.
        /// </summary>
        public const int GLUTTON_UNLOCKED = 14;
        public const int PROLIFERATOR_UNLOCKED = 16;
        public const int DEFENDER_UNLOCKED = 17;

        // hints over multiple sessions
        int _ambushHint;
        public int AmbushHint { get { return _ambushHint; } set { _ambushHint = value; Save(); } }

        int _burrowingHint;
        public int BurrowingHint { get { return _burrowingHint; } set { _burrowingHint = value; Save(); } }

        int _carnivoreHint;
        public int CarnivoreHint { get { return _carnivoreHint; } set { _carnivoreHint = value; Save(); } }

        public const int CARNIVORE_UNLOCKED = 6;

        int _climbingHint;
        public int ClimbingHint { get { return _climbingHint; } set { _climbingHint = value; Save(); } }

        int _cooperationHint;
        public int CooperationHint { get { return _cooperationHint; } set { _cooperationHint = value; Save(); } }

        int _defensiveHerdingHint;
        public int DefensiveHerdingHint { get { return _defensiveHerdingHint; } set { _defensiveHerdingHint = value; Save(); } }

        int _fertileHint;
        public int FertileHint { get { return _fertileHint; } set { _fertileHint = value; Save(); } }

        int _foragingHint;
        public int ForagingHint { get { return _foragingHint; } set { _foragingHint = value; Save(); } }

        int _hardShellHint;
        public int HardShellHint { get { return _hardShellHint; } set { _hardShellHint = value; Save(); } }

        int _hornsHint;
        public int HornsHint { get { return _hornsHint; } set { _hornsHint = value; Save(); } }

        int _longNeckHint;
        public int LongNeckHint { get { return _longNeckHint; } set { _longNeckHint = value; Save(); } }

        /// <summary>
        /// BinaryFormatter matches fields by name, so renaming these tutorialNHint fields would
        /// drop the stored values from existing saves. The property names can change freely.
        /// </summary>
        int _tutorial4Hint;
        public int ScavengerHint { get { return _tutorial4Hint; } set { _tutorial4Hint = value; Save(); } }

        public const int SCAVENGER_UNLOCKED = 8;

        int _tutorial5Hint;
        public int PackHuntingHint { get { return _tutorial5Hint; } set { _tutorial5Hint = value; Save(); } }

        int _tutorial6Hint;
        public int FatTissueHint { get { return _tutorial6Hint; } set { _tutorial6Hint = value; Save(); } }

        int _tutorial7Hint;
        public int IntelligenceHint { get { return _tutorial7Hint; } set { _tutorial7Hint = value; Save(); } }

        int _tutorial8Hint;
        public int SymbiosisHint { get { return _tutorial8Hint; } set { _tutorial8Hint = value; Save(); } }

        int _warningCallHint;
        public int WarningCallHint { get { return _warningCallHint; } set { _warningCallHint = value; Save(); } }

        /// <summary>
        /// Challenge updates
        /// </summary>
        DateTime _lastChallengeUpdate;
        public DateTime LastChallengeUpdate { get { return _lastChallengeUpdate; } set { _lastChallengeUpdate = value; Save(); } }


        /// <summary>
        /// Old challenge state for upgrades
        /// </summary>
        ChallengeState _weeklyChallenge;

        /// <summary>
        /// Weekly challenge mode state
        /// </summary>
        public ChallengeState WeeklyChallenge { get { return _weeklyChallenge; } set { _weeklyChallenge = value; Save(); } }

        #endregion

        #region Avatars

        /// <summary>
        /// This initializer does not run for loaded saves; ReconcileExistingSaveFile replaces a
        /// null list.
        /// </summary>
        List<int> _unlockedAvatars = new List<int>();
        int _selectedAvatar;
        int _selectedColor;
        int _profilePicture;
        int _profileColor;

        public const int MAX_RANKING = 24;

        void InitializeAvatarSelection()
        {
            // No duplicate check, so callers run this on a fresh or just-cleared list.
            _unlockedAvatars.Add(0);
        }

        /// <summary>
        /// Returns the player's selected avatar
        /// </summary>
        public int SelectedAvatar { get { return _selectedAvatar; } set { if (IsAvatarUnlocked(value)) { _selectedAvatar = value; Save(); } } }

        /// <summary>
        /// Returns the player's avatar color
        /// </summary>
        public int SelectedAvatarColor { get { return _selectedColor; } set { _selectedColor = value; Save(); } }

        /// <summary>
        /// Returns the player's selected profile picture
        /// </summary>
        public int ProfilePicture { get { return _profilePicture; } set { _profilePicture = value; Save(); } }

        /// <summary>
        /// Returns the player's profile color
        /// </summary>
        public int ProfileColor { get { return _profileColor; } set { _profileColor = value; Save(); } }

        /// <summary>
        /// Returns whether a certain avatar is unlocked
        /// </summary>
        /// <param name="avatarIndex">Index of the avatar</param>
        /// <returns></returns>
        public bool IsAvatarUnlocked(int avatarIndex)
        {
            return _unlockedAvatars.Contains(avatarIndex);
        }

        /// <summary>
        /// Unlocks a certain player avatar
        /// </summary>
        public void UnlockAvatar(int avatarIndex)
        {
            // Duplicates are kept, so UnlockedAvatarCount can exceed the number of distinct
            // avatars.
            _unlockedAvatars.Add(avatarIndex);
            Save();
        }

        /// <summary>
        /// Generates a list of new random indexes the player has not unlocked already
        /// </summary>
        public List<int> GetRandomAvatars(List<int> selectedAvatars, int numToAdd)
        {
            // Returns distinct indices that are absent from selectedAvatars. It always returns at
            // least one, even for numToAdd of 0 or less. It never returns if numToAdd exceeds the
            // count of free indices below MAX_RANKING.
            List<int> indexList = new List<int>();

            do
            {
                int randVal = 0;
                do
                {
                    // The integer Range excludes its upper bound, so values run from 0 to 23.
                    randVal = UnityEngine.Random.Range(0, EvoSaveState.MAX_RANKING);
                }
                while (selectedAvatars.Contains(randVal) || indexList.Contains(randVal));

                indexList.Add(randVal);

            } while (indexList.Count < numToAdd);

            return indexList;
        }

        /// <summary>
        /// Returns the number of unlocked avatars by the player
        /// </summary>
        public int UnlockedAvatarCount { get { return _unlockedAvatars.Count; } }

        #endregion

        #region AI

        //List of all the AIPersonalities the player has unlocked
        List<AIPersonality> _unlockedPersonalities = new List<AIPersonality>();

        //Personalties chosen by the player from the Order UI
        List<AIPersonality> _selectedPersonalities = new List<AIPersonality>();
        /// <summary>
        /// Parallel to _selectedPersonalities: index i is the same AI seat in both lists, so every
        /// add, replace and remove touches both.
        /// </summary>
        List<AIDifficulty> _selectedDifficulties = new List<AIDifficulty>();

        /// <summary>
        /// Whether the player is using the latest species' personal icon as their avatar
        /// If they are, the avatar will update automatically on sim if newer
        /// </summary>
        bool _autoUpdateAvatar = true;
        public bool AutoUpdateAvatar { get { return _autoUpdateAvatar; } set { _autoUpdateAvatar = value; Save(); } }

        /// <summary>
        /// Golden Species Skin
        /// </summary>
        bool _goldenSpeciesSkin = true;
        public bool GoldenSpeciesSkin { get { return _goldenSpeciesSkin; } set { _goldenSpeciesSkin = value; Save(); } }

        List<int> _creatureCreator = new List<int>();

        /// <summary>
        /// Empty. The lists it follows are created by field initializers or by
        /// ReconcileExistingSaveFile.
        /// </summary>
        void InitializeAIPersonalities()
        {
        }

        /// <summary>
        /// Returns true if the AI Personality has been unlocked in the single player campaign
        /// </summary>
        public bool IsAIPersonalityUnlocked(AIPersonality personality)
        {
            // The listed personalities unlock at tutorial thresholds, and any other personality
            // counts as unlocked. Example: progress 8 unlocks Carnivore and Scavenger but not
            // Glutton, which needs 14.
            switch (personality)
            {
                case AIPersonality.Carnivore:
                    return _tutorialProgress >= CARNIVORE_UNLOCKED;

                case AIPersonality.Defender:
                    return _tutorialProgress >= DEFENDER_UNLOCKED;

                case AIPersonality.Glutton:
                    return _tutorialProgress >= GLUTTON_UNLOCKED;

                case AIPersonality.Proliferator:
                    return _tutorialProgress >= PROLIFERATOR_UNLOCKED;

                case AIPersonality.Scavenger:
                    return _tutorialProgress >= SCAVENGER_UNLOCKED;
            }

            return true;
        }

        /// <summary>
        /// Unlocked a personality, to the pool of available ai's, for the multiple
        /// AI select UI
        /// </summary>
        /// <param name="personality">the EX: High Stress AI personality </param>
        public void UnlockPersonality(AIPersonality personality)
        {
        }

        /// <summary>
        /// Last game played
        /// </summary>
        bool _hasSavedGame;
        string _savedGame = string.Empty;
        bool _hasSavedSequence;
        string _savedSequence;
        int _savedSequenceIndex;
        string _savedHistory;

        public bool HasSavedGame { get { return _hasSavedGame; } private set { _hasSavedGame = value; } }
        /// <summary>
        /// HasSavedGame follows the string: null or empty clears it.
        /// </summary>
        public string SavedGame { get { return _savedGame; } set { _savedGame = value; HasSavedGame = !string.IsNullOrEmpty(_savedGame); Save(); } }

        public bool HasSavedSequence { get { return _hasSavedSequence; } private set { _hasSavedSequence = value; } }
        public string SavedSequence { get { return _savedSequence; } set { _savedSequence = value; HasSavedSequence = !string.IsNullOrEmpty(_savedSequence); Save(); } }
        public int SavedSequenceIndex { get { return _savedSequenceIndex; } set { _savedSequenceIndex = value; Save(); } }
        public string SavedHistory { get { return _savedHistory; } set { _savedHistory = value; Save(); } }

        /// <summary>
        /// Selected deck
        /// </summary>
        string _selectedDeck = "standard";
        /// <summary>
        /// This setter does not save; the value reaches disk only when another setter next saves.
        /// </summary>
        public string SelectedDeck { get { return _selectedDeck; } set { _selectedDeck = value; } }

        /// <summary>
        /// Number of AI in the single player playerbase
        /// </summary>
        public int AICount { get { return _selectedPersonalities.Count; } }

        /// <summary>
        /// Out-of-range indices, including any index on an empty list, fall back to Beginner.
        /// </summary>
        public AIDifficulty GetAIDifficulty(int index)
        {
            if (index >= 0 && index < _selectedDifficulties.Count)
            {
                return _selectedDifficulties[index];
            }

            return AIDifficulty.Beginner;
        }

        /// <summary>
        /// Out-of-range indices fall back to Balanced.
        /// </summary>
        public AIPersonality GetAIPersonality(int index)
        {
            if (index >= 0 && index < _selectedPersonalities.Count)
            {
                return _selectedPersonalities[index];
            }

            return AIPersonality.Balanced;
        }

        /// <summary>
        /// Add a new AI to the player's playerbase, limited to 3
        /// </summary>
        /// <param name="type"></param>
        public void AddAI(AIDifficulty difficulty, AIPersonality type)
        {
            // With three seats filled, the newest choice overwrites the last seat instead of
            // growing the list.
            if (_selectedPersonalities.Count < MAX_AI_PLAYERS)
            {
                _selectedDifficulties.Add(difficulty);
                _selectedPersonalities.Add(type);
            }
            else
            {
                //if player selects new one, overwrite 
                _selectedDifficulties[MAX_AI_PLAYERS - 1] = difficulty;
                _selectedPersonalities[MAX_AI_PLAYERS - 1] = type;
            }
            Save();
        }

        /// <summary>
        /// Saves the selected difficulty and type to the player's AI Setup.
        /// </summary>
        /// <param name="index">The UI index of the AI.</param>
        /// <param name="difficulty">The difficulty of the AI.</param>
        /// <param name="type">The type of the AI.</param>
        public void ReplaceAI(int index, AIDifficulty difficulty, AIPersonality type)
        {
            // The bound is MAX_AI_PLAYERS, not the list size. The index must also be below
            // AICount, or the list indexer throws.
            if (index >= 0 && index < MAX_AI_PLAYERS)
            {
                _selectedDifficulties[index] = difficulty;
                _selectedPersonalities[index] = type;

                Save();
            }
        }

        /// <summary>
        /// Remove an AI from the current loadout based on index
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAI(int index)
        {
            // Same precondition as ReplaceAI. Later seats shift down one index.
            if (index >= 0 && index < MAX_AI_PLAYERS)
            {
                _selectedDifficulties.RemoveAt(index);
                _selectedPersonalities.RemoveAt(index);
                Save();
            }
        }

        #endregion

        #region News

        /// <summary>
        /// List of news article id's that the player has read
        /// </summary>
        List<int> _readNews = new List<int>();
        /// <summary>
        /// Replacing this list or adding to it directly does not save.
        /// </summary>
        public List<int> ReadNews { get { return _readNews; } set { _readNews = value; } }

        /// <summary>
        /// Mark an article as read using the id
        /// </summary>
        public void MarkAsReadNews(int id)
        {
            // No duplicate check, so marking an article twice stores its id twice.
            _readNews.Add(id);
            this.Save();
        }

        #endregion

        #region Text Chat

        /// <summary>
        /// Last known player display name
        /// </summary>
        string _displayName;

        public string DisplayNameCache { get { return _displayName; } set { _displayName = value; Save(); } }

        /// <summary>
        /// Whether the user would like to offline their display name
        /// </summary>
        bool _offlineDisplayName;

        /// <summary>
        /// Turning this off also clears the cached display name in the same save.
        /// </summary>
        public bool OfflineDisplayName { get { return _offlineDisplayName; } set { _offlineDisplayName = value; if (!value) _displayName = string.Empty; Save(); } }

        /// <summary>
        /// Player's facebook email
        /// </summary>
        string _email;

        /// <summary>
        /// Cache the last email used for offlines
        /// </summary>
        public string EmailCache { get { return _email; } set { _email = value; Save(); } }

        /// <summary>
        /// Whether the user wants to offline their email
        /// </summary>
        bool _offlineEmail;

        /// <summary>
        /// Whether the user wants to offline their current email
        /// </summary>
        public bool OfflineEmail { get { return _offlineEmail; } set { _offlineEmail = value; if (!value) _email = string.Empty; Save(); } }

        bool _offlineRanking;
        public bool OfflineRanking { get { return _offlineRanking; } set { _offlineRanking = value; Save(); } }

        string _creature;
        bool _offlineCreature;
        /// <summary>
        /// Turning this off also clears the cached creature in the same save.
        /// </summary>
        public bool OfflineCreature { get { return _offlineCreature; } set { _offlineCreature = value; if (!value) _creature = string.Empty; Save(); } }
        public string CreatureCache { get { return _creature; } set { _creature = value; Save(); } }

        bool _offlineAvatar;
        public bool OfflineAvatar { get { return _offlineAvatar; } set { _offlineAvatar = value; Save(); } }

        bool _offlineCampaign;
        public bool OfflineCampaign { get { return _offlineCampaign; } set { _offlineCampaign = value; Save(); } }

        bool _offlineMute;
        public bool OfflineMute { get { return _offlineMute; } set { _offlineMute = value; Save(); } }

        List<string> _mutedPlayers = new List<string>();
        public List<string> OfflineMuteCache { get { return _mutedPlayers; } set { _mutedPlayers = value; } }

        bool _offlineMessage;
        public bool OfflineMessage { get { return _offlineMessage; } set { _offlineMessage = value; Save(); } }

        bool _offlineAddFriend;
        public bool OfflineAddFriend { get { return _offlineAddFriend; } set { _offlineAddFriend = value; Save(); } }

        List<string> _friendsAdded = new List<string>();
        public List<string> OfflineAddFriendCache { get { return _friendsAdded; } set { _friendsAdded = value; Save(); } }

        bool _offlineRemoveFriend = false;
        public bool OfflineRemoveFriend { get { return _offlineRemoveFriend; } set { _offlineRemoveFriend = value; } }

        List<string> _friendsRemoved = new List<string>();
        public List<string> OfflineRemoveFriendCache { get { return _friendsRemoved; } set { _friendsRemoved = value; } }

        List<GameResultState> _gameResults = new List<GameResultState>();
        public List<GameResultState> OfflineGamesCache { get { return _gameResults; } set { _gameResults = value; } }

        /// <summary>
        /// Backs _ranking, which an upgrade resets to MAX_RANKING.
        /// </summary>
        public int OfflineRankingCache { get { return _ranking; } set { _ranking = value; Save(); } }
        int _points;
        public int OfflinePointsCache { get { return _points; } set { _points = value; Save(); } }

        #endregion

        #region Saving and Loading

        /// <summary>
        /// Name of the save file, so that it is iterative
        /// </summary>
        const string SAVE_FILE_NAME = "/save.bin";

        /// <summary>
        /// Saves the settings to disk
        /// </summary>
        private void Save()
        {
            // Nearly every setter calls this, so each change reserializes and rewrites the whole
            // object synchronously on the calling thread.
            BinaryFormatter binFormatter = new BinaryFormatter();
            FileStream writer = File.Open(Application.persistentDataPath + SAVE_FILE_NAME, FileMode.OpenOrCreate);
            binFormatter.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Load the savestate object from the hard drive
        /// </summary>
        public static EvoSaveState Load()
        {
            // With no file, Create builds the defaults and also writes a file.
            if (DoesSaveFileExist)
            {
                BinaryFormatter binFormatter = new BinaryFormatter();
                FileStream reader = File.Open(Application.persistentDataPath + SAVE_FILE_NAME, FileMode.Open);
                // Deserialization skips constructors and field initializers.
                // ReconcileExistingSaveFile repairs null lists before the object is handed out.
                EvoSaveState save = (EvoSaveState)binFormatter.Deserialize(reader);
                reader.Close();

                save.ReconcileExistingSaveFile();

                return save;
            }
            else
            {
                return Create();
            }
        }

        /// <summary>
        /// Create a new save state
        /// </summary>
        /// <returns></returns>
        static EvoSaveState Create()
        {
            // A new object has _version 0, so reconcile runs every upgrade step and saves. This
            // writes the file on first launch.
            EvoSaveState save = new EvoSaveState();

            // Set defaults
            save._animationSpeed = DEFAULT_ANIMATION_SPEED;

            // Reconcile itself
            save.ReconcileExistingSaveFile();

            return save;
        }

        /// <summary>
        /// Determines whether or not to initialize file using default properties
        /// </summary>
        public static bool DoesSaveFileExist
        {
            get
            {
                return File.Exists(Application.persistentDataPath + SAVE_FILE_NAME);
            }
        }

        /// <summary>
        /// Reconciles the save data if parts of the object (base object version or any subobjects) need to be updated
        /// </summary>
        private void ReconcileExistingSaveFile()
        {
            // Any of these lists can be null after a load, since initializers do not run. Each one
            // gets an empty list or its default contents.
            bool requiresResave = false;

            // Reconcile outdated betas
            if (this._unlockedAvatars == null)
            {
                requiresResave = true;
                _unlockedAvatars = new List<int>();
                InitializeAvatarSelection();
            }
            if (this._unlockedPersonalities == null)
            {
                requiresResave = true;
                _unlockedPersonalities = new List<AIPersonality>();
                InitializeAIPersonalities();
            }
            if (this._selectedDifficulties == null)
            {
                // Must run before the _selectedPersonalities null check below, so that
                // difficulties come from the saved personalities: Hard becomes Expert, and all
                // others become Beginner.
                if (this._selectedPersonalities != null)
                {
                    requiresResave = true;
                    _selectedDifficulties = new List<AIDifficulty>();
                    for (int i = 0; i < _selectedPersonalities.Count; ++i)
                    {
                        this._selectedDifficulties.Add(
                            this._selectedPersonalities[i] != AIPersonality.Hard ? 
                                AIDifficulty.Beginner : AIDifficulty.Expert);
                    }
                }
                else
                {
                    requiresResave = true;
                    _selectedDifficulties = new List<AIDifficulty>();
                }
            }
            if (this._selectedPersonalities == null)
            {
                requiresResave = true;
                _selectedPersonalities = new List<AIPersonality>();
            }
            if (this._friendsAdded == null)
            {
                requiresResave = true;
                _friendsAdded = new List<string>();
            }
            if (this._friendsRemoved == null)
            {
                requiresResave = true;
                _friendsRemoved = new List<string>();
            }
            if (this._mutedPlayers == null)
            {
                requiresResave = true;
                _mutedPlayers = new List<string>();
            }
            if (this._gameResults == null)
            {
                requiresResave = true;
                _gameResults = new List<GameResultState>();
            }
            if (this._readNews == null)
            {
                requiresResave = true;
                _readNews = new List<int>();
            }

            // Update file if the version is out of date
            if (this._version <= CURRENT_VERSION)
            {
                // The <= test also holds for current files, so every load rewrites the file. The
                // reset block inside ReconcileFileVersion still needs a strictly lower version.
                requiresResave = true;
                ReconcileFileVersion();
            }

            // mark it as current
            if (requiresResave)
            {
                // Stamped only after ReconcileFileVersion, because its steps branch on the old
                // value.
                this._version = CURRENT_VERSION;
                Save();
            }
        }
        #endregion
    }
}
