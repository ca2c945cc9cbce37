/*
 * Drives the end-of-game discoveries tab: it shows the player's saved rank and points on a pair of
 * stacked index cards, then builds DOTween sequences that fly earned and lost discovery pips onto
 * the cards, cancel gains against losses, and shuffle the cards when a rank is gained or lost.
 * Initialize must run first, since it loads the saved rank and points and seeds the four card
 * slots that later removals index into. OnEndGameDiscoveriesTally then assembles the whole tally
 * from the spawn, tally and card-flip builders and appends any creature unlock sequence. Counters
 * such as _ranking, _pointsShown, _rankProgressed and _totalRanksProgressed change while the
 * sequence is being built, whereas callbacks such as the flip setup and the removals read shared
 * fields only when they play, so the order of building matters.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.API;
using DG.Tweening;
using TMPro;
using I2.Loc;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Manages full logic and visuals for the end game discoveries tab within end game stats.
    /// </summary>
    public class EndGameDiscoveriesTab : MonoBehaviour
    {
        /// <summary>
        /// Tab clicks are forwarded to this tally through OnDiscoveriesTabClick.
        /// </summary>
        public EndGamePipTally EndGamePipTally;

        [Header("Tab")]
        public Image TabImage; 
        /// <summary>
        /// LitSprite is applied when the tab is selected through OnButtonClick(bool); OnDeselectTab
        /// restores UnlitSprite.
        /// </summary>
        public Sprite LitSprite;
        public Sprite UnlitSprite;
        public Sprite HoverSprite;

        [Header("Index Card")]
        public RectTransform CurrentIndexCard;
        public RectTransform NextIndexCard;
        /// <summary>
        /// Indexed by rank minus one, so rank 1 uses element 0 and the list needs at least as many
        /// entries as the highest rank shown.
        /// </summary>
        public List<Sprite> IndexCardsSprites = new List<Sprite>();

        [Header("Discovery Pip")]
        public RectTransform DiscoveryGainPrefab;
        public RectTransform DiscoveryLostPrefab;

        [Header("Discoveries")]
        public RectTransform OverallWinDiscovery;
        public RectTransform MultiplayerADayDiscovery;
        public RectTransform WinStreakDiscovery;
        /// <summary>
        /// These lists are indexed by the count of wins or losses against humans, so those counts
        /// must not exceed the list sizes; only the first three slots get their marker child
        /// activated.
        /// </summary>
        public List<RectTransform> WinToHumanDiscovery;
        public List<RectTransform> LoseToHumanDiscovery;
        /// <summary>
        /// Four slots on each card. CurrentRankDiscovery world positions are the landing targets
        /// for added pips, while a new pip is parented to whichever list matches _rankProgressed.
        /// </summary>
        public List<RectTransform> CurrentRankDiscovery;
        public List<RectTransform> NextRankDiscovery;

        /// <summary>
        /// The pop-up box is scaled from zero to one and back by GuideBoxSequence when a newly
        /// reached avatar is not yet unlocked.
        /// </summary>
        [Header("Pop Up Box")]
        public RectTransform GuidePopUpBox;

        [Header("Visual Elements")]
        public Image CurrentIndexCardImage;
        public Image NextIndexCardImage;
        public Image CurrentSpeciesAvatar;
        public Image NextSpeciesAvatar;
        /// <summary>
        /// Its world position is where the incoming card's avatar is parked while the guide box is
        /// open.
        /// </summary>
        public Image GuidePopUpBoxSpeciesAvatar;
        
        [Header("Colors")]
        public ColorAvatar PlayerAvatar;

        [Header("Texts")]
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI InfoWins;
        public TextMeshProUGUI InfoElo;
        public TextMeshProUGUI GuidePopUpText;
        /// <summary>
        /// Filled by SetNextDisocveryRequirementText with the requirement for the next discovery at
        /// a given rank.
        /// </summary>
        public TextMeshProUGUI NextDiscoveryText;

        /// <summary>
        /// The mask height is set to NO_LOSE_Y in Initialize when the saved rank is at or beyond
        /// MaxRankingLose.
        /// </summary>
        [Header("Mask")]
        public RectTransform DiscoveryMask;
        /// <summary>
        /// Set by both click handlers and cleared by OnDeselectTab.
        /// </summary>
        [HideInInspector] public bool IsSelected;

        // Ranking before the game started / User saved ranking
        private int _ranking;
        
        // Points before the game started / User saved points
        private int _points;

        // Shown in UI rankings
        private int _rankingShown;

        // Shown in UI point distribution
        private int _pointsShown;

        // Total ranks progressed this game (all rank ups)
        private int _totalRanksProgressed;

        /// <summary>
        /// Toggled while the sequence is built, once per rank gained; it picks which slot list new
        /// pips are parented under and which card moves forward in the shuffle.
        /// </summary>
        private bool _rankProgressed;
        /// <summary>
        /// Toggled when each progression flip finishes playing; it decides which image, avatar and
        /// slot list belong to the card coming to the front.
        /// </summary>
        private bool _cardsFlipped;
        
        // Used for AH promote SFX
        private int _promoteCount;

        // Retrieved in Awake
        private Vector3 _nextAvatarLocalPos;

        /// <summary>
        /// Pulse size used when a pip lands in its discovery slot, before it settles back to scale
        /// one.
        /// </summary>
        private Vector3 SCALE_PULSE = new Vector3(1.25f, 1.25f, 1.25f);
        /// <summary>
        /// Peak size at the dip of a pip flying to the card, and the size a removed pip grows to
        /// while fading out.
        /// </summary>
        private Vector3 SCALE_GROW = new Vector3(3f, 3f, 3f);
        /// <summary>
        /// Size a pip ends at once it sits in a card slot.
        /// </summary>
        private Vector3 SCALE_APPLY = new Vector3(1.875f, 1.875f, 1.875f);
        /// <summary>
        /// Anchored positions the cards settle into; during a shuffle both pass through TOP and
        /// BOTTOM with TRANSISTION_ROTATION before landing at FRONT and BACK with their own tilts.
        /// </summary>
        private Vector2 FRONT_CARD_POSITION = new Vector2(260, -66);
        private Vector2 BACK_CARD_POSITION = new Vector2(280, -86);
        private Vector2 TOP_CARD_POSITION = new Vector2(270, 120);
        private Vector2 BOTTOM_CARD_POSITION = new Vector2(260, -180);
        private Vector3 FRONT_ROTATION = Vector3.zero;
        private Vector3 BACK_ROTATION = new Vector3(0, 0, -3);
        private Vector3 TRANSISTION_ROTATION = new Vector3(0, 0, -1.5f);

        private List<RectTransform> _newDiscoveries = new List<RectTransform>(); // New points
        private List<RectTransform> _lostDiscoveries = new List<RectTransform>(); // Lost points
        /// <summary>
        /// Holds four entries indexed by slot. Removals look entries up when their callback plays,
        /// so after a regression refills the slots, later removals hide the new pips.
        /// </summary>
        private List<RectTransform> _currentDiscoveries = new List<RectTransform>(); // Points on index card

        /// <summary>
        /// World-space Y that a pip drops to midway through its flight to the card.
        /// </summary>
        private float DIP_Y = -2.5f;
        /// <summary>
        /// Cached by OnEndGameDiscoveriesTally; the spawn builder and the position list both read
        /// from it.
        /// </summary>
        private PlayerProgressionData _playerProgressionData;

        // The constant variables scale for NewDiscovery prefabs
        private const float DISCOVERY_LARGE_SCALE = 0.75f;
        private const float DISCOVERY_NORMAL_SCALE = 0.4f;

        // Off screen starting positions of NewDiscovery prefabs
        private const float DISCOVERY_PIP_START_X_POSITION = -2500;

        // New Discovery mask
        private const float NO_LOSE_Y = 340;

        // The max competency promote SFX
        private const int MAX_PROMOTE = 5;

        // Terms
        private const string TERM_RANK_CONGRATS = "Rank_Congrats";
        /// <summary>
        /// Joined with a two-digit rank number, such as "Rank_" + "09", to form a rank title term.
        /// </summary>
        private const string TERM_RANK = "Rank_";
        private const string TERM_RANK_PROMOTED = "Rank_Promoted";
        /// <summary>
        /// These AI terms are chosen by rank band in SetNextDisocveryRequirementText.
        /// </summary>
        private const string TERM_AI_EXPERT = "AI_Expert";
        private const string TERM_AI_HARD = "AI_Hard";
        private const string TERM_AI_MEDIUM = "AI_Medium";
        private const string TERM_AI_EASY = "AI_Easy";
        private const string TERM_RANK_BEAT = "Rank_Beat";
        private const string WORD_OR = "Word_Or";
        private const string WORD_AI = "Word_AI";
        private const string TERM_RANK_MULTIPLAYER = "Rank_Multiplayer";

        #region Audio

        // Sound Effects
        private const string SFX_PIP = "Progression Pip";
        /// <summary>
        /// Played with a numeric suffix from 1 to MAX_PROMOTE, as in "Promote 3".
        /// </summary>
        private const string SFX_PROMOTE = "Promote";
        private const string SFX_DEMOTE = "Demote";
        private const string SFX_SHUFFLE = "Progression Shuffle";
        private const string SFX_STATUS = "Progression Status";

        #endregion

        /// <summary>
        /// Stores the next avatar's starting local position so GuideBoxSequence can move an avatar
        /// back there after it was parked on the guide box.
        /// </summary>
        private void Awake()
        {
            _nextAvatarLocalPos = NextSpeciesAvatar.rectTransform.localPosition;
        }

        /// <summary>
        /// Must be called before the tally. Loads the saved rank and points, puts one pip in each
        /// filled slot of the current card, and fills the name, avatar, wins and Elo fields from
        /// the given player.
        /// </summary>
        public void Initialize(PlayerState player)
        {
            _ranking = PlatformManager.Instance.StatRanking;
            _points = PlatformManager.Instance.StatPoints;
            _rankingShown = _ranking;
            _pointsShown = _points;

            // Disable discovery require text
            if (_ranking >= PlatformManager.Instance.MaxRankingLose)
            {
                // The tally never regresses a rank at or beyond MaxRankingLose, so the mask height
                // is set to NO_LOSE_Y here.
                this.DiscoveryMask.sizeDelta = new Vector2(DiscoveryMask.sizeDelta.x, NO_LOSE_Y);
            }

            // Set current points on index card list to be all null initially
            for (int i = 0; i < 4; i++)
            {
                // Four placeholder slots so the tally can assign by index; slots above the saved
                // points stay null until a pip is added.
                this._currentDiscoveries.Add(null);
            }

            // Set current discoveries on index card
            for (int i = 0; i < _points; i++)
            {
                // One pip per saved point, so _points must not exceed four or the
                // CurrentRankDiscovery count; for example, 2 saved points fill slots 0 and 1.
                RectTransform discoveryPip = Instantiate(DiscoveryGainPrefab, CurrentRankDiscovery[i].anchoredPosition3D, DiscoveryGainPrefab.rotation, CurrentRankDiscovery[i]);
                discoveryPip.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                // Zeroed after parenting so the pip sits at the slot's origin whatever position it
                // was instantiated at.
                discoveryPip.localPosition = Vector3.zero;
                this._currentDiscoveries[i] = discoveryPip;
            }

            // Index cards
            SetCurrentIndexCardBasedOnRank();
            SetNextDisocveryRequirementText(_ranking);

            // Set avatar and color
            this.CurrentSpeciesAvatar.sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(PlatformManager.Instance.MaxRankingTotal - _ranking, AvatarType.Omnivore);
            PlayerAvatarManager avatarManager = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerAvatarManager;
            Sprite avatarSprite = avatarManager.GetAvatarSprite(player.PlayerAvatar);
            Color primaryColor = avatarManager.GetPrimaryColor(player.PlayerColor);
            Color secondaryColor = avatarManager.GetSecondaryColor(player.PlayerColor);
            PlayerName.text = player.Name;

            // Set color and image
            this.PlayerAvatar.Initialize();
            this.PlayerAvatar.SetAvatar(avatarSprite, primaryColor, secondaryColor);

            InfoWins.SetText(player.Wins.ToString());
            InfoElo.SetText(player.Elo.ToString());
        }

        #region Audio

        public void OnPipSFX()
        {
            MasterAudio.PlaySoundAndForget(SFX_PIP);
        }

        /// <summary>
        /// Each call raises the suffix until it reaches MAX_PROMOTE: the first call plays "Promote
        /// 1", and the fifth and every later call play "Promote 5". The counter is only ever
        /// increased in this class.
        /// </summary>
        public void OnPromoteSFX()
        {
            // AH sound effects
            if (this._promoteCount < MAX_PROMOTE)
            {
                this._promoteCount++;
            }
            MasterAudio.PlaySoundAndForget(SFX_PROMOTE + " " + _promoteCount);
        }

        public void OnDemoteSFX()
        {
            MasterAudio.PlaySoundAndForget(SFX_DEMOTE);
        }

        public void OnShuffleSFX()
        {
            MasterAudio.PlaySoundAndForget(SFX_SHUFFLE);
        }

        public void OnStatusSFX()
        {
            MasterAudio.PlaySoundAndForget(SFX_STATUS);
        }

        #endregion

        public void OnDeselectTab()
        {
            IsSelected = false;
            this.TabImage.sprite = this.UnlitSprite;
        }

        /// <summary>
        /// Marks the tab selected and notifies the tally owner; unlike the overload below, it
        /// leaves the tab sprite unchanged.
        /// </summary>
        public void OnButtonClick()
        {
            IsSelected = true;
            this.EndGamePipTally.OnDiscoveriesTabClick();
        }

        /// <summary>
        /// Same as the parameterless overload, but it also lights the tab sprite.
        /// </summary>
        public void OnButtonClick(bool isAutoSwitch)
        {
            IsSelected = true;
            this.TabImage.sprite = this.LitSprite;
            this.EndGamePipTally.OnDiscoveriesTabClick();
        }

        /// <summary>
        /// Builds the whole tally without playing it. Returns null when there is no progression
        /// data, or when the rank is 1 or below and no creature unlock sequence exists.
        /// </summary>
        public Sequence OnEndGameDiscoveriesTally(float speedMultiplier)
        {
            // Gap between spawning the pips and tallying them; for example, speed 2 gives 0.25 s.
            float discoveryPipSpawnDelay = 0.5f / speedMultiplier;
            this._playerProgressionData = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerProgression.PlayerProgressionData;
            if (this._playerProgressionData == null)
            {
                return null;
            }

            Sequence allSequence = null;

            // Requested before the tally builders run, so it receives _ranking and
            // _totalRanksProgressed as they stand before this build changes them.
            Sequence unlockGo = EvoManager.Instance.PlaySpaceController.UIController.CreatureCreatorUI.ShowUnlockedCreatures(speedMultiplier, this._ranking, _totalRanksProgressed);
            if (_ranking > 1 || unlockGo != null)
            {
                allSequence = DOTween.Sequence();

                // At rank 1 or below the pip animation is skipped entirely, leaving only the
                // unlock sequence.
                if (this._ranking > 1)
                {
                    // Show new points added
                    allSequence.Append(DiscoveryPipsSpawnAndTweenToNewDiscoveries(speedMultiplier));

                    // And finally change ranking in the index card if able
                    allSequence.AppendInterval(discoveryPipSpawnDelay);
                    // Remove lost points and add new points if able
                    allSequence.Append(DiscoveryPipsTallySequence(speedMultiplier));
                }

                
                if (unlockGo != null)
                {
                    allSequence.Append(unlockGo);
                }

                // The creature creator panel is shown only when an unlock sequence exists and is
                // hidden otherwise.
                EvoManager.Instance.PlaySpaceController.UIController.CreatureCreatorUI.gameObject.SetActive(unlockGo != null);
            }


            return allSequence;
        }

        /// <summary>
        /// Creates every earned and lost pip off screen and tweens each into its discovery slot.
        /// Each pip starts half a travel time after the previous one, so the pips overlap: at speed
        /// 1, travel takes 0.75 s and starts fall at 0, 0.375, 0.75 s and so on. Pips are added in
        /// a fixed order (overall win, multiplayer, win streak, human wins, then losses), and
        /// GetListOfNewGainedDiscoveryPositions repeats that order.
        /// </summary>
        private Sequence DiscoveryPipsSpawnAndTweenToNewDiscoveries(float speedMultplier)
        {
            // Travel time is 0.75 divided by speed, reusing the DISCOVERY_LARGE_SCALE value.
            float discoveryPipSpawnDelay = DISCOVERY_LARGE_SCALE / speedMultplier;
            int currDelayCount = 0;

            Sequence parentSequecnce = DOTween.Sequence();

            if (_playerProgressionData.OverallWinDiscovery > 0)
            {
                AddDiscoveryPipToList(DiscoveryGainPrefab, OverallWinDiscovery, _newDiscoveries);
                Sequence childSequence = DOTween.Sequence();
                // The pip is a child of its slot, so moving it to local zero lands it on the slot.
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOLocalMove(Vector3.zero, discoveryPipSpawnDelay));
                childSequence.AppendCallback(OnPipSFX);
                // The pulse lasts 0.25 s each way and is not scaled by speed.
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(SCALE_PULSE, 0.25f));
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(Vector3.one, 0.25f));
                // Reveals the slot's own marker once the pip has landed.
                childSequence.AppendCallback(() => { OverallWinDiscovery.GetChild(0).gameObject.SetActive(true); });
                // currDelayCount increases with every pip across all the blocks, giving each pip a
                // later start time.
                parentSequecnce.Insert((currDelayCount++) * discoveryPipSpawnDelay * 0.5f, childSequence);
            }

            if (this._playerProgressionData.MultiplayerADayDiscovery > 0)
            {
                AddDiscoveryPipToList(DiscoveryGainPrefab, MultiplayerADayDiscovery, _newDiscoveries);
                Sequence childSequence = DOTween.Sequence();
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOLocalMove(Vector3.zero, discoveryPipSpawnDelay));
                childSequence.AppendCallback(OnPipSFX);
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(SCALE_PULSE, 0.25f));
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(Vector3.one, 0.25f));
                childSequence.AppendCallback(() => { MultiplayerADayDiscovery.GetChild(0).gameObject.SetActive(true); });
                parentSequecnce.Insert((currDelayCount++) * discoveryPipSpawnDelay * 0.5f, childSequence);
            }

            if (this._playerProgressionData.SameDayWinStreakDiscovery > 0)
            {
                AddDiscoveryPipToList(DiscoveryGainPrefab, WinStreakDiscovery, _newDiscoveries);
                Sequence childSequence = DOTween.Sequence();
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOLocalMove(Vector3.zero, discoveryPipSpawnDelay));
                childSequence.AppendCallback(OnPipSFX);
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(SCALE_PULSE, 0.25f));
                childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(Vector3.one, 0.25f));
                childSequence.AppendCallback(() => { WinStreakDiscovery.GetChild(0).gameObject.SetActive(true); });
                parentSequecnce.Insert((currDelayCount++) * discoveryPipSpawnDelay * 0.5f, childSequence);
            }

            if (this._playerProgressionData.BeatAHumanDiscovery > 0)
            {
                for (int i = 0; i < this._playerProgressionData.BeatAHumanDiscovery; i++)
                {
                    // Slot i is used for the i-th human win, so BeatAHumanDiscovery must fit
                    // within WinToHumanDiscovery.
                    AddDiscoveryPipToList(DiscoveryGainPrefab, WinToHumanDiscovery[i], _newDiscoveries);
                    Sequence childSequence = DOTween.Sequence();
                    childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOLocalMove(Vector3.zero, discoveryPipSpawnDelay));
                    childSequence.AppendCallback(OnPipSFX);
                    childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(SCALE_PULSE, 0.25f));
                    childSequence.Append(_newDiscoveries[_newDiscoveries.Count - 1].DOScale(Vector3.one, 0.25f));
                    // Only indexes 0 to 2 reveal a marker, and each lambda uses a constant index
                    // rather than the loop variable.
                    if (i == 0)
                    {
                        childSequence.AppendCallback(() => { WinToHumanDiscovery[0].GetChild(0).gameObject.SetActive(true); });
                    }
                    else if (i == 1)
                    {
                        childSequence.AppendCallback(() => { WinToHumanDiscovery[1].GetChild(0).gameObject.SetActive(true); });
                    }
                    else if (i == 2)
                    {
                        childSequence.AppendCallback(() => { WinToHumanDiscovery[2].GetChild(0).gameObject.SetActive(true); });
                    }
                    parentSequecnce.Insert((currDelayCount++) * discoveryPipSpawnDelay * 0.5f, childSequence);
                }
            }

            if (this._playerProgressionData.LoseToAHumanDiscovery > 0)
            {
                for (int i = 0; i < this._playerProgressionData.LoseToAHumanDiscovery; i++)
                {
                    // Loss pips use the lost prefab and go into _lostDiscoveries, which the tally
                    // then uses in order.
                    AddDiscoveryPipToList(DiscoveryLostPrefab, LoseToHumanDiscovery[i], _lostDiscoveries);
                    Sequence childSequence = DOTween.Sequence();
                    childSequence.Append(_lostDiscoveries[_lostDiscoveries.Count - 1].DOLocalMove(Vector3.zero, discoveryPipSpawnDelay));
                    childSequence.AppendCallback(OnPipSFX);
                    childSequence.Append(_lostDiscoveries[_lostDiscoveries.Count - 1].DOScale(SCALE_PULSE, 0.25f));
                    childSequence.Append(_lostDiscoveries[_lostDiscoveries.Count - 1].DOScale(Vector3.one, 0.25f));
                    if (i == 0)
                    {
                        childSequence.AppendCallback(() => { LoseToHumanDiscovery[0].GetChild(0).gameObject.SetActive(true); });
                    }
                    else if (i == 1)
                    {
                        childSequence.AppendCallback(() => { LoseToHumanDiscovery[1].GetChild(0).gameObject.SetActive(true); });
                    }
                    else if (i == 2)
                    {
                        childSequence.AppendCallback(() => { LoseToHumanDiscovery[2].GetChild(0).gameObject.SetActive(true); });
                    }
                    parentSequecnce.Insert((currDelayCount++) * discoveryPipSpawnDelay * 0.5f, childSequence);
                }
            }

            return parentSequecnce;
        }

        /// <summary>
        /// Instantiates the pip under its slot, then places it 2500 units to the left in local
        /// space at unit scale, ready for its entry tween.
        /// </summary>
        private void AddDiscoveryPipToList(RectTransform prefab, RectTransform parent, List<RectTransform> list)
        {
            list.Add(Instantiate(prefab, parent));
            list[list.Count - 1].localPosition = new Vector3(DISCOVERY_PIP_START_X_POSITION, 0, 0);
            list[list.Count - 1].localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// Builds three phases in order. First, losses cancel against the same number of new pips.
        /// Next, the remaining new pips are added to the card, possibly ranking up. Finally, any
        /// leftover losses remove pips from the top slot down, regressing a rank when the card
        /// empties unless the rank is at or beyond MaxRankingLose. Example: 3 losses, 1 gain and 2
        /// points on the card: lost pip 0 cancels new pip 0, then lost pips 1 and 2 remove card
        /// slots 1 and 0.
        /// </summary>
        private Sequence DiscoveryPipsTallySequence(float speedMultiplier)
        {
            float discoveryPipSpawnDelay = 0.5f / speedMultiplier;

            Sequence mainSequence = DOTween.Sequence();
            // Read through the same property path as the cached _playerProgressionData field.
            PlayerProgressionData playerProgressionData = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerProgression.PlayerProgressionData;

            // decrementDelay counts losses already spent; discoveriesFIFOCount is the index of the
            // first new pip that was not cancelled.
            int decrementDelay = 0;
            int discoveriesFIFOCount = 0;

            List<Vector3> newPointsPositionList = new List<Vector3>();
            // Parallel to _newDiscoveries: entry i is the world position of new pip i's slot.
            GetListOfNewGainedDiscoveryPositions(newPointsPositionList);

            if (playerProgressionData.LoseToAHumanDiscovery > 0 && _newDiscoveries.Count > 0)
            {
                // Example: 2 losses against 3 gains cancel 2, leaving new pip 2 to be added.
                int discoveriesToRemove = Mathf.Min(playerProgressionData.LoseToAHumanDiscovery, _newDiscoveries.Count);
                decrementDelay += discoveriesToRemove;
                discoveriesFIFOCount += discoveriesToRemove;
                for (int i = 0; i < discoveriesToRemove; i++)
                {
                    // Lost pip i flies to new pip i's slot and, once it has faded, hides that new
                    // pip.
                    mainSequence.Append(PipToCurrentRankSubtractionSequence(_lostDiscoveries, _newDiscoveries[i], i, newPointsPositionList[i], speedMultiplier, i, false));
                }
            }

            // Starts after the cancelled pips; each addition advances _pointsShown as it is built.
            for (int i = discoveriesFIFOCount; i < _newDiscoveries.Count; i++)
            {
                mainSequence.Append(PipToCurrentRankAdditionSequence(_newDiscoveries, speedMultiplier, i));
            }

            // Losses not absorbed by gains now take points from the card.
            if (playerProgressionData.LoseToAHumanDiscovery > 0 && decrementDelay < playerProgressionData.LoseToAHumanDiscovery)
            {
                // Top filled slot, using _pointsShown as left by the additions above.
                int discoveryCount = _pointsShown - 1;
                int remainingPointsToRemoveCount = playerProgressionData.LoseToAHumanDiscovery - decrementDelay;
                for (int i = decrementDelay; i < playerProgressionData.LoseToAHumanDiscovery; i++)
                {
                    // The card is empty. Below MaxRankingLose, the rank drops and the flip refills
                    // all four slots, so removal resumes from the top slot; otherwise the
                    // remaining losses are dropped.
                    if (discoveryCount < 0)
                    {
                        if (_ranking < PlatformManager.Instance.MaxRankingLose)
                        {
                            // Top slot index of the refilled card; for example, PointsToRank 4
                            // gives slot 3.
                            discoveryCount = PlatformManager.Instance.PointsToRank - 1;
                            mainSequence.Append(FlipIndexCardsOnRegression(speedMultiplier));
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Lost pip i flies to the slot's world position read now, at build time, and
                    // hides whichever pip occupies that slot when the removal plays.
                    mainSequence.Append(PipToCurrentRankSubtractionSequence(_lostDiscoveries, _currentDiscoveries[discoveryCount], discoveryCount, CurrentRankDiscovery[discoveryCount].position, speedMultiplier, i, true));
                    discoveryCount--;
                }
            }

            return mainSequence;
        }

        /// <summary>
        /// Flies new pip count in a dip arc to the next free slot, records it as that slot's
        /// occupant, and reparents it there when the flight ends. Advancing _pointsShown at build
        /// time is what gives each later call the next slot.
        /// </summary>
        private Sequence PipToCurrentRankAdditionSequence(List<RectTransform> list, float speedMultiplier, int count)
        {
            Sequence childSequence = DOTween.Sequence();
            float discoveryPipSpawnDelay = 0.5f / speedMultiplier;
            // The vertical path has two halves: down to DIP_Y while growing to 3x, then up to the
            // slot while shrinking to 1.875x. The horizontal move inserted at time zero spans both
            // halves.
            childSequence.Append(list[count].DOMoveY(DIP_Y, discoveryPipSpawnDelay / 2));
            childSequence.Join(list[count].DOScale(SCALE_GROW, discoveryPipSpawnDelay / 2));
            childSequence.Append(list[count].DOMoveY(CurrentRankDiscovery[_pointsShown].position.y, discoveryPipSpawnDelay / 2));
            childSequence.Join(list[count].DOScale(SCALE_APPLY, discoveryPipSpawnDelay / 2));
            childSequence.Insert(0, list[count].DOMoveX(CurrentRankDiscovery[_pointsShown].position.x, discoveryPipSpawnDelay));
            // Pips land on CurrentRankDiscovery positions but are parented under NextRankDiscovery
            // after an odd number of rank-ups.
            List<RectTransform> CurrentDiscoveryListTouse = _rankProgressed ? NextRankDiscovery : CurrentRankDiscovery;
            _currentDiscoveries[_pointsShown] = list[count];

            childSequence.AppendCallback(OnPromoteSFX);
            // Captured before _pointsShown is incremented, so the callback reparents the pip to
            // this slot rather than the next one.
            RectTransform pipParent = CurrentDiscoveryListTouse[_pointsShown];
            childSequence.AppendCallback(() => { list[count].SetParent(pipParent); });

            // Add to discoveries view
            _pointsShown++;

            // Rank-up threshold: four points normally, two at rank 24. Example: at rank 10 with 3
            // points, the fourth pip resets the count to 0, sets rank 9 and appends the flip.
            if (_pointsShown == 4 || ((_pointsShown == 2) && _ranking == 24))
            {
                _pointsShown = 0;
                _ranking--;
                _totalRanksProgressed++;
                // The flip is built with _ranking already lowered and with _rankProgressed still
                // holding its value from before the toggle below.
                childSequence.Append(FlipIndexCardsOnProgression(speedMultiplier));
                _rankProgressed = !_rankProgressed;
            }

            return childSequence;
        }

        /// <summary>
        /// Animates lost pip count to tweenPosition and fades it while it grows. It then hides that
        /// pip together with the pip at discoveryToRemoveIndex, taken from either the card slots or
        /// the new pips. Card removals use the same dip arc as additions; cancelling a new pip uses
        /// a straight move.
        /// </summary>
        private Sequence PipToCurrentRankSubtractionSequence(List<RectTransform> list, RectTransform transformToRemove, int discoveryToRemoveIndex, Vector3 tweenPosition, float speedMultiplier, int count, bool isRemovingFromCurrentDiscoveries)
        {
            Sequence childSequence = DOTween.Sequence();
            float discoveryPipSpawnDelay = 0.5f / speedMultiplier;
            if (isRemovingFromCurrentDiscoveries)
            {
                // Current rank discoveries
                childSequence.Append(list[count].DOMoveY(DIP_Y, discoveryPipSpawnDelay / 2));
                childSequence.Join(list[count].DOScale(SCALE_GROW, discoveryPipSpawnDelay / 2));
                childSequence.Append(list[count].DOMoveY(tweenPosition.y, discoveryPipSpawnDelay / 2));
                childSequence.Join(list[count].DOScale(SCALE_APPLY, discoveryPipSpawnDelay / 2));
                childSequence.Insert(0, list[count].DOMoveX(tweenPosition.x, discoveryPipSpawnDelay));
                childSequence.Append(list[count].DOScale(SCALE_GROW, discoveryPipSpawnDelay / 2));
                // Fades the pip's Image to clear while it grows to 3x, so it vanishes over the
                // slot.
                childSequence.Join(list[count].GetComponent<Image>().DOColor(Color.clear, discoveryPipSpawnDelay / 2));
            }
            else
            {
                // New rank discoveries
                childSequence.Append(list[count].DOMove(tweenPosition, discoveryPipSpawnDelay));
                childSequence.Append(list[count].DOScale(SCALE_GROW, discoveryPipSpawnDelay / 2));
                childSequence.Join(list[count].GetComponent<Image>().DOColor(Color.clear, discoveryPipSpawnDelay / 2));
            }

            childSequence.AppendCallback(OnDemoteSFX);

            // The pip to hide is looked up by index when the callback runs, not when it is built.
            childSequence.AppendCallback(() => { RemoveDiscovery(list[count], transformToRemove, discoveryToRemoveIndex, isRemovingFromCurrentDiscoveries); });

            return childSequence;
        }

        /// <summary>
        /// Deactivates, without destroying, both the lost pip and the target pip, which is chosen
        /// by index from _currentDiscoveries or _newDiscoveries.
        /// </summary>
        private void RemoveDiscovery(RectTransform discoveryLostTransform, RectTransform transformToRemove, int discoveryToRemove, bool isRemovingFromCurrentDiscoveries)
        {
            discoveryLostTransform.gameObject.SetActive(false);

            if (isRemovingFromCurrentDiscoveries)
            {
                _currentDiscoveries[discoveryToRemove].gameObject.SetActive(false);
            }
            else
            {
                _newDiscoveries[discoveryToRemove].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Plays the setup callback at time zero, then the card shuffle, then the guide box if the
        /// avatar for the new rank is still locked. It ends by toggling _cardsFlipped, so the next
        /// flip treats the other card as the incoming one.
        /// </summary>
        private Sequence FlipIndexCardsOnProgression(float speedMultiplier)
        {
            Sequence mainSequence = DOTween.Sequence();

            mainSequence.Append(FlipIndexCardsOnProgressionSwitchCards(speedMultiplier));

            // The caller has already lowered _ranking, so this checks the avatar of the rank just
            // reached.
            if (!PlatformManager.Instance.IsAvatarUnlocked(PlatformManager.Instance.MaxRankingTotal - _ranking))
            {
                mainSequence.Append(GuideBoxSequence(speedMultiplier));
            }

            mainSequence.AppendCallback(() => { _cardsFlipped = !_cardsFlipped; });
            mainSequence.InsertCallback(0, FlipIndexCardsOnProgressionSetup);

            return mainSequence;
        }

        /// <summary>
        /// Runs when the flip starts playing and reads _rankingShown and _cardsFlipped at that
        /// time. It lowers _rankingShown by one, puts the new rank's sprite and avatar on the
        /// incoming card, and prepares the guide box if that avatar is locked.
        /// </summary>
        private void FlipIndexCardsOnProgressionSetup()
        {
            // Two-digit rank numbers for term keys: with _rankingShown 10, current is "10" and
            // next is "09"; with 5, current is "05" and next is "04".
            string currentAvatarNumber = ((_rankingShown < 10 ? "0" : string.Empty) + _rankingShown);
            string nextAvatarNumber = ((_rankingShown <= 10 ? "0" : string.Empty) + (_rankingShown - 1));

            _rankingShown--;
            SetGuideBoxEnabled(false);
            SetNextIndexCard(_rankingShown);
            if (_cardsFlipped)
            {
                // When the current card is the incoming one, its slots are hidden before it comes
                // forward.
                for (int i = 0; i < CurrentRankDiscovery.Count; i++)
                {
                    CurrentRankDiscovery[i].gameObject.SetActive(false);
                }

                // The avatar index is MaxRankingTotal minus the rank, so a smaller rank number
                // gives a larger index.
                CurrentSpeciesAvatar.sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(PlatformManager.Instance.MaxRankingTotal - _rankingShown, AvatarType.Omnivore);
            }
            else
            {
                NextSpeciesAvatar.sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(PlatformManager.Instance.MaxRankingTotal - _rankingShown, AvatarType.Omnivore);
            }

            // The incoming avatar is hidden and parked on the guide box position; GuideBoxSequence
            // later shows it and moves it back.
            if (!PlatformManager.Instance.IsAvatarUnlocked(PlatformManager.Instance.MaxRankingTotal - _rankingShown))
            {
                SetNextSpeciesAvatarEnabled(false);
                if (_cardsFlipped)
                {
                    CurrentSpeciesAvatar.rectTransform.position = GuidePopUpBoxSpeciesAvatar.rectTransform.position;
                }
                else
                {
                    NextSpeciesAvatar.rectTransform.position = GuidePopUpBoxSpeciesAvatar.rectTransform.position;
                }

                // Builds the text from localization terms: congratulations with the current rank
                // title, a promotion line, then the next rank title.
                GuidePopUpText.text = LocalizationManager.GetTermTranslation(TERM_RANK_CONGRATS) + " " + LocalizationManager.GetTermTranslation(TERM_RANK + currentAvatarNumber) + "!" + " \n" + LocalizationManager.GetTermTranslation(TERM_RANK_PROMOTED) + "\n" + LocalizationManager.GetTermTranslation(TERM_RANK + nextAvatarNumber) + "!";
                GuidePopUpBoxSpeciesAvatar.sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(PlatformManager.Instance.MaxRankingTotal - _rankingShown, AvatarType.Omnivore);
            }
        }

        /// <summary>
        /// Builds a shuffle lasting cardSpeed in two halves of cardSpeed/2. In the first half, one
        /// card slides to the bottom and the other to the top while both tilt. Their sibling order
        /// then swaps, so the incoming card draws on top, and in the second half they settle into
        /// front and back. When _rankProgressed is true the current card comes forward; otherwise
        /// the next card does.
        /// </summary>
        private Sequence FlipIndexCardsOnProgressionSwitchCards(float speedMultiplier)
        {
            // Runs immediately while the sequence is built, so the text changes before the flip
            // plays.
            SetNextDisocveryRequirementText(_ranking);
            float cardSpeed = 1.0f / speedMultiplier;
            
            Sequence flipCardSequence = DOTween.Sequence();

            // Show card swaping
            // Decrements index, flips next card
            if (_rankProgressed)
            {
                flipCardSequence.Append(NextIndexCard.DOAnchorPos(BOTTOM_CARD_POSITION, cardSpeed / 2)); ;
                flipCardSequence.Join(NextIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOAnchorPos(TOP_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
                flipCardSequence.AppendCallback(() =>
                {
                    // Swapping sibling indexes changes which card the UI draws last, and so which
                    // one appears in front.
                    int nextIndexSiblingIndex = NextIndexCard.GetSiblingIndex();
                    NextIndexCard.SetSiblingIndex(CurrentIndexCard.GetSiblingIndex());
                    CurrentIndexCard.SetSiblingIndex(nextIndexSiblingIndex);
                });
                flipCardSequence.Append(NextIndexCard.DOAnchorPos(BACK_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(NextIndexCard.DOLocalRotate(BACK_ROTATION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOAnchorPos(FRONT_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOLocalRotate(FRONT_ROTATION, cardSpeed / 2));
                flipCardSequence.InsertCallback(0, OnShuffleSFX);
            }
            // Backs up index, flips current card
            else
            {
                flipCardSequence.Append(CurrentIndexCard.DOAnchorPos(BOTTOM_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
                flipCardSequence.Join(NextIndexCard.DOAnchorPos(TOP_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(NextIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
                flipCardSequence.AppendCallback(() =>
                {
                    int currIndexCardSiblingIndex = CurrentIndexCard.GetSiblingIndex();
                    CurrentIndexCard.SetSiblingIndex(NextIndexCard.GetSiblingIndex());
                    NextIndexCard.SetSiblingIndex(currIndexCardSiblingIndex);
                });
                flipCardSequence.Append(CurrentIndexCard.DOAnchorPos(BACK_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(CurrentIndexCard.DOLocalRotate(BACK_ROTATION, cardSpeed / 2));
                flipCardSequence.Join(NextIndexCard.DOAnchorPos(FRONT_CARD_POSITION, cardSpeed / 2));
                flipCardSequence.Join(NextIndexCard.DOLocalRotate(FRONT_ROTATION, cardSpeed / 2));
                flipCardSequence.InsertCallback(0, OnShuffleSFX);
            }

            return flipCardSequence;
        }

        /// <summary>
        /// Shows the guide box, reveals the incoming avatar and holds for 3/speed seconds. It then
        /// moves that avatar back to its saved local position while the box shrinks to zero, with
        /// the status sound playing from the start.
        /// </summary>
        private Sequence GuideBoxSequence(float speedMultiplier)
        {
            Sequence guideIndexSequence = DOTween.Sequence();
            float guideSpeed = 0.5f / speedMultiplier;

            guideIndexSequence.AppendCallback(() =>
            {
                SetGuideBoxEnabled(true);
            });
            guideIndexSequence.Append(this.GuidePopUpBox.DOScale(Vector3.one, guideSpeed));
            guideIndexSequence.AppendCallback(() =>
            {
                SetNextSpeciesAvatarEnabled(true);
            });
            guideIndexSequence.AppendInterval(3.0f / speedMultiplier);
            // _rankProgressed is read while building, before the caller toggles it.
            if (_rankProgressed)
            {
                guideIndexSequence.Append(CurrentSpeciesAvatar.rectTransform.DOLocalMove(_nextAvatarLocalPos, guideSpeed));
            }
            else
            {
                guideIndexSequence.Append(NextSpeciesAvatar.rectTransform.DOLocalMove(_nextAvatarLocalPos, guideSpeed));
            }
            guideIndexSequence.Join(this.GuidePopUpBox.DOScale(Vector3.zero, guideSpeed));
            guideIndexSequence.InsertCallback(0, OnStatusSFX);

            return guideIndexSequence;
        }

        private void SetGuideBoxEnabled(bool enable)
        {
            this.GuidePopUpBox.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Acts on the avatar of the card coming forward, judged by _cardsFlipped at the moment of
        /// the call.
        /// </summary>
        private void SetNextSpeciesAvatarEnabled(bool enable)
        {
            if (_cardsFlipped)
            {
                CurrentSpeciesAvatar.gameObject.SetActive(enable);
            }
            else
            {
                NextSpeciesAvatar.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Raises the rank at build time and puts that rank's sprite and avatar on the next card,
        /// then plays a shuffle that brings the next card to the front. Its opening callback
        /// refills all four NextRankDiscovery slots with pips and stores them in
        /// _currentDiscoveries, so the removals that follow hide those new pips.
        /// </summary>
        private Sequence FlipIndexCardsOnRegression(float speedMultiplier)
        {
            _ranking++;
            SetNextIndexCard(_ranking);
            NextSpeciesAvatar.sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(PlatformManager.Instance.MaxRankingTotal - _ranking, AvatarType.Omnivore);

            float cardSpeed = 1.0f / speedMultiplier;

            Sequence progressionSequence = DOTween.Sequence();
            progressionSequence.AppendCallback(() =>
            {
                // _ranking is read when the callback plays, after building has finished.
                SetNextDisocveryRequirementText(_ranking);
                for (int i = 0; i < 4; i++)
                {
                    RectTransform discoveryPip = Instantiate(DiscoveryGainPrefab, NextRankDiscovery[i].anchoredPosition3D, DiscoveryGainPrefab.rotation, NextRankDiscovery[i]);
                    discoveryPip.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    discoveryPip.localPosition = Vector3.zero;
                    this._currentDiscoveries[i] = discoveryPip;
                }
            });

            // Show card flip
            progressionSequence.Append(CurrentIndexCard.DOAnchorPos(TOP_CARD_POSITION, cardSpeed / 2));
            progressionSequence.Join(CurrentIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
            progressionSequence.Join(NextIndexCard.DOAnchorPos(BOTTOM_CARD_POSITION, cardSpeed / 2));
            progressionSequence.Join(NextIndexCard.DOLocalRotate(TRANSISTION_ROTATION, cardSpeed / 2));
            progressionSequence.AppendCallback(() =>
            {
                int nextIndexSiblingIndex = CurrentIndexCard.GetSiblingIndex();
                CurrentIndexCard.SetSiblingIndex(NextIndexCard.GetSiblingIndex());
                NextIndexCard.SetSiblingIndex(nextIndexSiblingIndex);
            });
            progressionSequence.Append(CurrentIndexCard.DOAnchorPos(BACK_CARD_POSITION, cardSpeed / 2));
            progressionSequence.Join(CurrentIndexCard.DOLocalRotate(BACK_ROTATION, cardSpeed / 2));
            progressionSequence.Join(NextIndexCard.DOAnchorPos(FRONT_CARD_POSITION, cardSpeed / 2));
            progressionSequence.Join(NextIndexCard.DOLocalRotate(FRONT_ROTATION, cardSpeed / 2));
            progressionSequence.InsertCallback(0, OnShuffleSFX);

            return progressionSequence;
        }

        /// <summary>
        /// Adds world positions in the same order the pips are spawned and covers only gained
        /// discoveries, so index i matches _newDiscoveries[i].
        /// </summary>
        private void GetListOfNewGainedDiscoveryPositions(List<Vector3> positionList)
        {
            if (this._playerProgressionData.OverallWinDiscovery > 0)
            {
                positionList.Add(this.OverallWinDiscovery.position);
            }

            if (this._playerProgressionData.MultiplayerADayDiscovery > 0)
            {
                positionList.Add(this.MultiplayerADayDiscovery.position);
            }

            if (this._playerProgressionData.SameDayWinStreakDiscovery > 0)
            {
                positionList.Add(this.WinStreakDiscovery.position);
            }

            if (this._playerProgressionData.BeatAHumanDiscovery > 0)
            {
                for (int i = 0; i < this._playerProgressionData.BeatAHumanDiscovery; i++)
                {
                    positionList.Add(this.WinToHumanDiscovery[i].position);
                }
            }
        }

        /// <summary>
        /// Rank r uses sprite r - 1, so the rank must lie between 1 and the sprite count.
        /// </summary>
        private void SetCurrentIndexCardBasedOnRank()
        {
            this.CurrentIndexCardImage.sprite = this.IndexCardsSprites[_ranking - 1];
        }

        /// <summary>
        /// Sets the sprite on the card that is currently behind, chosen by _cardsFlipped.
        /// </summary>
        private void SetNextIndexCard(int newRank)
        {
            if (_cardsFlipped)
            {
                this.CurrentIndexCardImage.sprite = this.IndexCardsSprites[newRank - 1];
            }
            else
            {
                this.NextIndexCardImage.sprite = this.IndexCardsSprites[newRank - 1];
            }
        }

        /// <summary>
        /// Picks an AI requirement from the rank: above 21 any AI, 20 to 21 easy, 18 to 19 medium,
        /// 16 to 17 hard, 14 to 15 expert; at rank 13 or lower only the multiplayer line is shown.
        /// Example: rank 18 gives the beat line with the medium AI term, an "or" line, then the
        /// multiplayer line.
        /// </summary>
        private void SetNextDisocveryRequirementText(int rank)
        {
            string rankReq = string.Empty;
            bool beatAi = true;

            if (rank > 21)
            {
                rankReq = WORD_AI;
            }
            else if (rank > 19)
            {
                rankReq = TERM_AI_EASY;
            }
            else if (rank > 17)
            {
                rankReq = TERM_AI_MEDIUM;
            }
            else if (rank > 15)
            {
                rankReq = TERM_AI_HARD;
            }
            else if (rank > 13)
            {
                rankReq = TERM_AI_EXPERT;
            }
            else
            {
                beatAi = false;
            }

            string winAi = LocalizationManager.GetTermTranslation(TERM_RANK_BEAT) + " " + LocalizationManager.GetTermTranslation(rankReq) + "\n" + LocalizationManager.GetTermTranslation(WORD_OR) + "\n";
            NextDiscoveryText.text = (beatAi ? winAi : string.Empty) + LocalizationManager.GetTermTranslation(TERM_RANK_MULTIPLAYER);
        }
    }
}
