/*
 * Runs the end-of-game score screen: Initialize records each player's name and avatar, picks a
 * random row order and styles the buttons, then EndGameTally builds one nameplate row per player
 * and starts a coroutine that counts points in four phases (traits, population, meat, plant). In
 * each phase a pip sprite flies from the player's points bag in the world to the row, and a
 * matching slice is painted into that row's own texture. After counting, players are sorted by
 * score, rows tween into rank order, ranking badges appear, and a discoveries tally may play
 * before OnEndGameAnimationsComplete. Initialize must run before EndGameTally, because the tally
 * reads the PlayerData, _endGameOrder, _numberOfPlayers and _gameStatistics it fills. Every
 * coroutine wait divides by the shared _speedMultiplier, so the fast-forward button speeds up
 * whatever counting is left.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.API;
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Keeps two parallel collections: PlayerData holds per-player values and is indexed by player
    /// number until the final sort, while EndGameNameTemplates holds per-row UI and is indexed by
    /// display row.
    /// </summary>
    public class EndGamePipTally : AnimationEventHandler
    {
        /// <summary>
        /// Set after the final sort when the top-ranked player is the local player; it decides
        /// whether the fireworks are shown.
        /// </summary>
        public bool WinnerIsLocal;

        /// <summary>
        /// One entry per display row, appended in EndGameTally; the entry at row i shows player
        /// _endGameOrder[i], which is stored in its PlayerIndex.
        /// </summary>
        [HideInInspector]
        public List<EndGamePipTallyNameTemplate> EndGameNameTemplates = new List<EndGamePipTallyNameTemplate>();
        public ParticleSystem FireworksSystem;
        public PlayerAvatarManager PlayerAvatars;
        public Shader PipstackShader;

        /// <summary>
        /// Caps how far along the stack a flying pip travels: its target x is at most 8 *
        /// MaxVisualStack + 5, so all later pips land on that same spot.
        /// </summary>
        public int MaxVisualStack;
        public Texture2D PipstackTextureBase;
        /// <summary>
        /// Indexed 0 to 13 by PickSlicedSection, so it needs at least 14 textures.
        /// </summary>
        public Texture2D[] SlicedSections;
        /// <summary>
        /// Indexed by rank; badges go to every rank except the last, so it needs one entry fewer
        /// than the player count.
        /// </summary>
        public Sprite[] RankedSprites;
        /// <summary>
        /// Indexed by the 0-based pip type: 0 traits, 1 population, 2 meat, 3 plant.
        /// </summary>
        public Sprite[] TransferPipSprites;

        /// <summary>
        /// X of the new-game button's anchored position, applied at the end of Initialize while its
        /// y is kept.
        /// </summary>
        private const int NEW_BUTTON_X = -450;
        /// <summary>
        /// Offset used once the menu is anchored to the left edge, in online games that have
        /// started and in scripted sequences.
        /// </summary>
        private const int MENU_LEFT_POSITION = 720;
        /// <summary>
        /// Base seconds for each pip flight and each counting step, divided by _speedMultiplier; at
        /// multiplier 20 a step takes 0.005 s.
        /// </summary>
        private const float TIMER_PER_PIP = 0.1f;
        /// <summary>
        /// Pause between count phases (scaled by the multiplier); also the unscaled duration of the
        /// ranking badge shrink.
        /// </summary>
        private const float TIMER_BETWEEN_TYPES = 0.25f;
        private const string SFX_PIP = "Pip Count Round End";
        private const string SFX_FIRST = "End Game First";
        private const string SFX_SECOND = "End Game Second";
        private const string SFX_THIRD = "End Game Third";
        /// <summary>
        /// Localization term whose translation is inserted as a folder prefix in every scoring
        /// button sprite path.
        /// </summary>
        private const string IMAGE_PATH = "Image_Path";

        /// <summary>
        /// Statistics snapshot taken in Initialize and read in EndGameTally for every player's
        /// totals.
        /// </summary>
        public EvoStatistics _gameStatistics;
        /// <summary>
        /// Divisor for every coroutine wait; EndGameTally sets it, and OnFFButtonClick raises it to
        /// 20 while counting is still running.
        /// </summary>
        private float _speedMultiplier = 1f;

        /// <summary>
        /// After the counting phases this list is sorted by score, so index becomes rank;
        /// PlayerIndex keeps each player's original number.
        /// </summary>
        [HideInInspector]
        public List<EndGamePipTallyPlayerData> PlayerData = new List<EndGamePipTallyPlayerData>();
        /// <summary>
        /// Random permutation of 0 to n-1 built in Initialize; entry i is the player number shown
        /// in row i.
        /// </summary>
        private List<int> _endGameOrder = new List<int>();
        private int _numberOfPlayers;
        private List<Tweener> _activeTweeners = new List<Tweener>();

        public RectTransform Menu;
        /// <summary>
        /// Indexed by player number; each bag's world position is projected to screen space to
        /// place where that player's pips start.
        /// </summary>
        public Transform[] PointsBagsInWorld;
        public GameObject EndGameNameTemplatePrefab;
        /// <summary>
        /// Parent of the nameplate rows; they are placed in it at fixed vertical offsets.
        /// </summary>
        public RectTransform FinalScoresContentParent;
        public RectTransform DiscoveriesContentParent;
        public RectTransform CreatureCreatorContentParent;
        public Button NewGameButton;
        public Button MainMenuButton;
        public Button ShareButton;
        public Button FFButton;
        public Button MinimizeButton;

        public EndGameFinalScoresTab FinalScoresTab;
        public EndGameDiscoveriesTab DiscoveriesTab;

        /// <summary>
        /// In sequence mode it picks sequence option 1. In an online match that has started it
        /// leaves the match and loads the main menu with true. In every other case it reloads the
        /// play space.
        /// </summary>
        public void OnRestartGameClick()
        {
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(1);
            }
            else if (PlatformManager.Instance.IsInGame && PlatformManager.Instance.HasMatchStarted)
            {
                // Normal in-match logic
                PlatformManager.Instance.LeaveMatch();
                PlatformManager.Instance.LoadMainMenu(true);
            }
            else
            {
                PlatformManager.Instance.ReloadPlaySpace();
            }
        }

        /// <summary>
        /// In sequence mode it picks sequence option 0; otherwise it loads the main menu, leaving
        /// the match first only when one is in progress.
        /// </summary>
        public void OnMainMenuClick()
        {
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(0);
            }
            else
            {
                if (PlatformManager.Instance.IsInGame)
                {
                    PlatformManager.Instance.LeaveMatch();
                }

                PlatformManager.Instance.LoadMainMenu();
            }
        }

        /// <summary>
        /// The counting coroutine reads _speedMultiplier at each wait, so raising it here shortens
        /// all remaining steps, e.g. 0.1 / 20 = 0.005 s per pip.
        /// </summary>
        public void OnFFButtonClick()
        {
            _speedMultiplier = 20f;

            //Complete current stack transitions
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                // DOKill(true) completes the running tweens on each row's transfer pip, snapping
                // it to its target. This needs the rows that EndGameTally creates to exist.
                EndGameNameTemplates[i].TransferPipTransform.DOKill(true);
            }

            FFButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// PlayerData is indexed by player number here, which matches that number only before the
        /// final sort. The row's name text is copied from PlayerName once in EndGameTally, so a
        /// rename after that does not change the visible text.
        /// </summary>
        public void SetNameOnPlayerDrop(IPlayer droppedPlayer)
        {
            PlayerData[droppedPlayer.PlayerNum].PlayerName = droppedPlayer.PlayerName + " AI";
        }

        /// <summary>
        /// Must run once, before EndGameTally. It fills PlayerData in player-number order, builds
        /// the random row order, takes the statistics snapshot and sets the look of the buttons.
        /// </summary>
        public void Initialize(List<PlayerState> players)
        {
            // The discoveries tab is given only the local player's state.
            DiscoveriesTab.Initialize(players[EvoManager.Instance.LocalPlayerIndex]);

            // && binds tighter than ||, so this reads as (in game and the game has started) or a
            // scripted sequence.
            if (PlatformManager.Instance.IsInGame && PlatformManager.Instance.HasGameStarted || EvoManager.Instance.PlaySpaceController.IsScriptedSequence)
            {
                // Setting both horizontal anchors to 0 pins the menu to the left edge, and the
                // anchored x of 720 then offsets it from that edge.
                Menu.anchorMin = new Vector2(0f, Menu.anchorMin.y);
                Menu.anchorMax = new Vector2(0f, Menu.anchorMax.y);
                Menu.anchoredPosition = new Vector2(MENU_LEFT_POSITION, 0f);

                // Fireworks
                FireworksSystem.gameObject.transform.localPosition = new Vector3(-225, 0f,0f);
            }
            
            // Later loops use this count to index players, PointsBagsInWorld and the rows, so all
            // of them need at least this many entries.
            _numberOfPlayers = players.Count;

            //Get refs for data
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                PlayerData.Add(new EndGamePipTallyPlayerData());
                PlayerData[i].PlayerIndex = i;
                PlayerData[i].PlayerName = players[i].Name;

                // For AI players, the difficulty and personality strings are parsed as enum names;
                // Enum.Parse throws when a string matches no member.
                if (players[i].Type == "AI")
                {
                    AIDifficulty difficulty = (AIDifficulty)System.Enum.Parse(typeof(AIDifficulty), players[i].Difficulty);
                    AIPersonality personality = (AIPersonality)System.Enum.Parse(typeof(AIPersonality), players[i].Personality);

                    // The AI avatar sprite is always requested with variant 0.
                    PlayerData[i].AvatarPicture = PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
                    PlayerData[i].AvatarColorPrimary = PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
                    PlayerData[i].AvatarColorSecondary = PlayerAvatars.GetAISecondaryColor(difficulty, personality);
                }
                else
                {
                    // Human players use their chosen avatar and colour index.
                    PlayerData[i].AvatarPicture = PlayerAvatars.GetAvatarSprite(players[i].PlayerAvatar);
                    PlayerData[i].AvatarColorPrimary = PlayerAvatars.GetPrimaryColor(players[i].PlayerColor);
                    PlayerData[i].AvatarColorSecondary = PlayerAvatars.GetSecondaryColor(players[i].PlayerColor);
                }
            }

            //Order end game player nameplates
            int randomPositionIndex;
            // Rejection sampling: a random index is drawn and discarded if already used, until all
            // n indices are in the list. For n = 3, the draws 2, 2 (rejected), 0, 1 give the order
            // [2, 0, 1]. This needs at least one player to finish.
            do
            {
                do
                {
                    //Choose random positions for the players to appear
                    randomPositionIndex = UnityEngine.Random.Range(0, _numberOfPlayers);

                    //Try again if the player already has a slot assigned
                } while (_endGameOrder.Contains(randomPositionIndex));

                _endGameOrder.Add(randomPositionIndex);

            } while (_numberOfPlayers != _endGameOrder.Count);

            // Kept for EndGameTally, which reads each player's logged totals from it.
            _gameStatistics = EvoManager.Instance.GameController.GetGameStatistics();

            // In sequence mode the main-menu button is hidden but given the review sprites, and
            // the new-game button uses the continue sprites and shows only for scenarios.
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                MainMenuButton.gameObject.SetActive(false);
                // Sprite paths are "UI/Buttons/" + the localized prefix + "Scoring/...";
                // Resources.Load returns null when no asset exists at that path.
                MainMenuButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_Lets-Review_Default");
                MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_Lets-Review_Hover") };

                NewGameButton.gameObject.SetActive(EvoManager.Instance.PlaySpaceController.IsScenario);
                NewGameButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_Continue_Default");
                NewGameButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_Continue_Hover") };
            }
            else
            {
                MainMenuButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_MainMenu_Default");
                MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_MainMenu_Hover") };

                // Shown when not in a game, or not in a private game, or when in a game that is in
                // the matchmaker with the background matchmaker off and the platform unlocked. For
                // example, a private game outside the matchmaker hides it.
                NewGameButton.gameObject.SetActive(!PlatformManager.Instance.IsInGame || !PlatformManager.Instance.InPrivateGame || PlatformManager.Instance.IsInGame && PlatformManager.Instance.InMatchmaker && !PlatformManager.Instance.BGMatchmakerEnabled && PlatformManager.Instance.PlatformUnlocked);
                NewGameButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_NewGame_Default");
                NewGameButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Scoring/Scoring_Button_NewGame_Hover") };
            }

            NewGameButton.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(NEW_BUTTON_X, NewGameButton.transform.GetComponent<RectTransform>().anchoredPosition.y);
        }

        /// <summary>
        /// Builds the rows from PlayerData and _endGameOrder, then starts the counting coroutine.
        /// speedMultiplier is stored for the waits and also passed on for the discoveries tally.
        /// </summary>
        public void EndGameTally(float speedMultiplier)
        {
            // Flags the world-space UI that the end-game menu is showing and turns on its score
            // icon.
            EvoManager.Instance.PlaySpaceController.WorldSpaceUI.IsShowingEndGameMenu = true;
            EvoManager.Instance.PlaySpaceController.WorldSpaceUI.ScoreIcon.gameObject.SetActive(true);

            // Resets the multiplier, so any earlier fast-forward value is replaced.
            _speedMultiplier = speedMultiplier;

            Menu.gameObject.SetActive(true);

            //Update backup storage of each player total score values
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                // Logged stats are indexed by player number and then by stat, matching
                // PlayerData's order at this point.
                PlayerData[i].TotalPopulation = _gameStatistics.GetLoggedStats()[i][EvoStat.PlayerPopulationScore];
                PlayerData[i].TotalTraits = _gameStatistics.GetLoggedStats()[i][EvoStat.PlayerTraitScore];
                PlayerData[i].TotalMeatFood = _gameStatistics.GetLoggedStats()[i][EvoStat.PlayerGainedMeatFood];
                PlayerData[i].TotalPlantFood = _gameStatistics.GetLoggedStats()[i][EvoStat.PlayerGainedPlantFood];
                PlayerData[i].PlayerTotalScore = _gameStatistics.GetLoggedStats()[i][EvoStat.PlayerTotalScore];
            }

            //Create the view with the name template and pip transfer area
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                // One row per display position, parented under the final scores content.
                GameObject tempObj = Instantiate(EndGameNameTemplatePrefab);
                RectTransform tempRect = tempObj.GetComponent<RectTransform>();
                tempRect.SetParent(FinalScoresContentParent);
                tempRect.localPosition = Vector3.zero;
                tempRect.rotation = Quaternion.identity;
                // Rows are 160 units apart starting at y 265; four players sit at 265, 105, -55
                // and -215.
                tempRect.anchoredPosition = new Vector2(0f, 265f - (i * 160));
                tempRect.localScale = Vector3.one;
                EndGameNameTemplates.Add(new EndGamePipTallyNameTemplate());
                // Row i shows player _endGameOrder[i]; that player's data is read through this
                // index from here on.
                EndGameNameTemplates[i].PlayerIndex = _endGameOrder[i];
                EndGameNameTemplates[i].ParentTransform = tempRect;

                EndGamePipTallyPlayerData player = PlayerData[_endGameOrder[i]];

                //Setup all of the name template variables such as color, name, pips...
                EndGameNameTemplates[i].PlayerNameText = tempRect.GetChild(2).GetComponent<Text>();
                EndGameNameTemplates[i].PlayerNameText.text = player.PlayerName;

                EndGameNameTemplates[i].AvatarLogic = tempRect.GetChild(3).GetChild(0).GetComponent<ColorAvatar>();
                EndGameNameTemplates[i].AvatarLogic.SetAvatar(player.AvatarPicture, player.AvatarColorPrimary, player.AvatarColorSecondary);

                EndGameNameTemplates[i].RankingSprite = tempRect.GetChild(4).GetComponent<Image>();

                EndGameNameTemplates[i].Pipstack = tempRect.GetChild(5).GetComponent<Image>();

                // Each row gets its own copy of the base texture and its own material, so painting
                // one row's pipstack leaves the others and the asset unchanged.
                EndGameNameTemplates[i].TextureInstance = Instantiate(PipstackTextureBase);

                EndGameNameTemplates[i].Pipstack.material = new Material(PipstackShader);
                EndGameNameTemplates[i].Pipstack.material.mainTexture = EndGameNameTemplates[i].TextureInstance;

                // The transfer pip is the first child of the pipstack image, so its local move
                // targets are relative to the pipstack.
                EndGameNameTemplates[i].TransferPipTransform = EndGameNameTemplates[i].Pipstack.transform.GetChild(0).GetComponent<RectTransform>();
                EndGameNameTemplates[i].TransferPip = EndGameNameTemplates[i].TransferPipTransform.GetComponent<Image>();

                EndGameNameTemplates[i].TraitsCircleTotalText = tempRect.GetChild(6).GetChild(0).GetComponent<Text>();
                EndGameNameTemplates[i].PopulationCircleTotalText = tempRect.GetChild(7).GetChild(0).GetComponent<Text>();
                EndGameNameTemplates[i].MeatFoodCircleTotalText = tempRect.GetChild(8).GetChild(0).GetComponent<Text>();
                EndGameNameTemplates[i].PlantFoodCircleTotalText = tempRect.GetChild(9).GetChild(0).GetComponent<Text>();

                EndGameNameTemplates[i].EqualsSign = tempRect.GetChild(10).GetComponent<RectTransform>();
                EndGameNameTemplates[i].TotalPointsUIText = tempRect.GetChild(11).GetChild(0).GetComponent<Text>();
                EndGameNameTemplates[i].TotalPointsUIText.text = 0.ToString();

                //Setup backpoint for food bags to spawn from
                EndGameNameTemplates[i].FoodBagSpawnPoint = new GameObject().AddComponent<RectTransform>();
                EndGameNameTemplates[i].FoodBagSpawnPoint.SetParent(this.transform);
                EndGameNameTemplates[i].FoodBagSpawnPoint.anchorMin = new Vector2(0, 0);
                EndGameNameTemplates[i].FoodBagSpawnPoint.anchorMax = new Vector2(0, 0);
                EndGameNameTemplates[i].FoodBagSpawnPoint.localScale = Vector3.one;


                // Find player points bag in world
                Transform playerPointsBag = PointsBagsInWorld[_endGameOrder[i]];


                // Find screenspace offset of position of current player's nameplate anchor 
                Vector3 endGameAnchorScreenSpace = Camera.main.WorldToScreenPoint((playerPointsBag.position) + (Vector3.forward));

                // Normalize to get position within resolution
                float normalizedEndGameAnchorScreenSpaceY = endGameAnchorScreenSpace.y / Screen.height;
                float normalizedEndGameAnchorScreenSpaceX = endGameAnchorScreenSpace.x / Screen.width;

                // Multiply that normalized number by canvas resolution
                EndGameNameTemplates[i].FoodBagSpawnPoint.anchoredPosition = new Vector2(normalizedEndGameAnchorScreenSpaceX * (1080f * Camera.main.aspect), normalizedEndGameAnchorScreenSpaceY * 1080f);

                // The first pip lands at x = 13, and each later pip adds 8.
                EndGameNameTemplates[i].CurrentHorizontalStackPosition = 13;
            }
            StartCoroutine(CountPipsForPlayersMethod3(speedMultiplier));
        }

        /// <summary>
        /// Resets the row's transfer pip to half scale at the food bag spawn point, then tweens it
        /// to full scale and to the next slot on the stack. Slots run 13, 21, 29 and so on, capped
        /// at 8 * MaxVisualStack + 5; with MaxVisualStack 50 the cap is 405.
        /// </summary>
        private void SendPip(int nameTemplateIndex, int pipTypeIndex, float time, int pipCount)
        {
            int pipWidth = 8;

            EndGameNameTemplates[nameTemplateIndex].TransferPip.enabled = true;
            EndGameNameTemplates[nameTemplateIndex].TransferPip.sprite = TransferPipSprites[pipTypeIndex];
            EndGameNameTemplates[nameTemplateIndex].TransferPipTransform.localScale = Vector3.one * .5f;
            // World position is copied because the spawn point and the pip have different parents.
            EndGameNameTemplates[nameTemplateIndex].TransferPipTransform.position = EndGameNameTemplates[nameTemplateIndex].FoodBagSpawnPoint.position;
            //Set overall scale
            EndGameNameTemplates[nameTemplateIndex].TransferPipTransform.DOScale(1f, time);
            //Move to current position 
            EndGameNameTemplates[nameTemplateIndex].TransferPipTransform.DOLocalMove(new Vector3(Mathf.Min ((pipWidth * MaxVisualStack) + 5, EndGameNameTemplates[nameTemplateIndex].CurrentHorizontalStackPosition), -32f, 0f), time);
            // The position advances even past the cap, so every later pip stays clamped to the
            // cap.
            EndGameNameTemplates[nameTemplateIndex].CurrentHorizontalStackPosition += pipWidth;
        }


        /// <summary>
        /// Maps a (previous, current) pair of 1-based type codes to an index in SlicedSections: 0
        /// none, 1 traits, 2 population, 3 meat, 4 plant. Current 1 gives 0 to 1, current 2 gives 2
        /// to 4, current 3 gives 5 to 8, and current 4 gives 9 to 13. For example, (1, 3) gives 6.
        /// Any pair not listed, such as a previous code above the current one, falls through to
        /// index 0.
        /// </summary>
        public Texture2D PickSlicedSection(int previousPipType, int currentPipType)
        {
            int slicedTexturesIndex = 0;
            switch (currentPipType)
            {
                case 1://Traits
                    switch (previousPipType)
                    {
                        case 0://None
                            slicedTexturesIndex = 0;
                            break;
                        case 1://Traits
                            slicedTexturesIndex = 1;
                            break;
                    }
                    break;
                case 2://Population
                    switch (previousPipType)
                    {
                        case 0://None
                            slicedTexturesIndex = 2;
                            break;
                        case 1://Traits
                            slicedTexturesIndex = 3;
                            break;
                        case 2://Population
                            slicedTexturesIndex = 4;
                            break;
                    }
                    break;
                case 3://Meat
                    switch (previousPipType)
                    {
                        case 0://None
                            slicedTexturesIndex = 5;
                            break;
                        case 1://Traits
                            slicedTexturesIndex = 6;
                            break;
                        case 2://Population
                            slicedTexturesIndex = 7;
                            break;
                        case 3://Meat
                            slicedTexturesIndex = 8;
                            break;
                    }
                    break;
                case 4://Plant
                    switch (previousPipType)
                    {
                        case 0://None
                            slicedTexturesIndex = 9;
                            break;
                        case 1://Traits
                            slicedTexturesIndex = 10;
                            break;
                        case 2://Population
                            slicedTexturesIndex = 11;
                            break;
                        case 3://Meat
                            slicedTexturesIndex = 12;
                            break;
                        case 4://Plant
                            slicedTexturesIndex = 13;
                            break;
                    }
                    break;
            }
            return SlicedSections[slicedTexturesIndex];
        }

        //Update shader texture
        private void UpdatePipStackTexture(EndGamePipTallyNameTemplate nameplateInfo, EndGamePipTallyPlayerData playerInfo, int pipTypeIndex, int pipCount, int pipCountOfType)
        {
            // Points beyond 100 are not painted. Up to 100, writes reach x = 818, so the base
            // texture must be at least that wide.
            if (pipCount > 100)
            {
                return;
            }

            if (!nameplateInfo.Pipstack.enabled)
                nameplateInfo.Pipstack.enabled = true;

            // pipCountOfType is the phase step: step 0 picks a joining slice, step 1 picks a
            // same-type slice, and later steps reuse CurrentSlicedSection, which is kept on the
            // row between calls.
            switch (pipTypeIndex)
            {
                //Case 0; Traits
                case 0:
                    if (pipCountOfType == 0)
                    {
                        nameplateInfo.CurrentSlicedSection = PickSlicedSection(0, 1);
                    }
                    else if (pipCountOfType == 1)
                    {
                        nameplateInfo.CurrentSlicedSection = PickSlicedSection(1, 1);
                    }
                    break;
                //Case 1: Population
                case 1:
                    // For the first pip of a type, the previous type is the nearest earlier
                    // category with a nonzero total; for example, meat with population 0 and
                    // traits 3 uses (1, 3), which is slice 6.
                    if (pipCountOfType == 0)
                    {
                        if (playerInfo.TotalTraits > 0)
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(1, 2);
                        }
                        else
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(0, 2);
                        }
                    }
                    else if (pipCountOfType == 1)
                    {
                        nameplateInfo.CurrentSlicedSection = PickSlicedSection(2, 2);
                    }
                    break;
                //Case 2: Meat
                case 2:
                    if (pipCountOfType == 0)
                    {
                        if (playerInfo.TotalPopulation > 0)
                        {
                            
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(2, 3);
                        }
                        else if (playerInfo.TotalTraits > 0)
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(1, 3);
                        }
                        else
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(0, 3);
                        }
                    }
                    else if (pipCountOfType == 1)
                    {
                        nameplateInfo.CurrentSlicedSection = PickSlicedSection(3, 3);
                    }
                    break;
                //Case 3: Plant
                case 3:
                    if (pipCountOfType == 0)
                    {
                        if (playerInfo.TotalMeatFood > 0)
                        { 
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(3, 4);
                        }
                        else if (playerInfo.TotalPopulation > 0)
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(2, 4);
                        }
                        else if (playerInfo.TotalTraits > 0)
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(1, 4);
                        }
                        else
                        {
                            nameplateInfo.CurrentSlicedSection = PickSlicedSection(0, 4);
                        }
                    }
                    else if (pipCountOfType == 1)
                    {
                        nameplateInfo.CurrentSlicedSection = PickSlicedSection(4, 4);
                    }
                    break;
            }
            // Copies the slice's pixels from the bottom-left corner of the chosen section texture.
            nameplateInfo.CurrentSlicedPixels = nameplateInfo.CurrentSlicedSection.GetPixels(0, 0, 8*3+2, 8*8);
            nameplateInfo.TextureInstance.SetPixels(pipCount * 8 - 8, 0, 8 * 3 + 2, 8 * 8, nameplateInfo.CurrentSlicedPixels);
            // Apply(false) uploads the changed pixels without recalculating mipmaps.
            nameplateInfo.TextureInstance.Apply(false);
        }

        /// <summary>
        /// Copies the row's running total to its text; it is called after each pip's flight wait,
        /// so the number changes as the pip lands.
        /// </summary>
        private void DisplayScore(int nameTemplateIndex)
        {
            EndGameNameTemplates[nameTemplateIndex].TotalPointsUIText.text = EndGameNameTemplates[nameTemplateIndex].TotalPoints.ToString();
        }

        /// <summary>
        /// Called before SendPip, so the running total already includes the pip in flight.
        /// </summary>
        private void IncreasePipCount(int nameTemplateIndex)
        {
            EndGameNameTemplates[nameTemplateIndex].TotalPoints++;
        }

        /// <summary>
        /// Counts four phases with the same pattern. Each phase runs as many steps as the highest
        /// total in that category. In each step, every row whose total exceeds the step index gets
        /// one point and a pip; after the wait, those rows update their score, category circle and
        /// texture. With trait totals 3 and 1, both rows count at step 0 and only the first at
        /// steps 1 and 2. The waits read the _speedMultiplier field, so fast-forward applies, and
        /// the speedMultiplier parameter is only passed on to AutoSwitchToDiscoveriesTab.
        /// </summary>
        IEnumerator CountPipsForPlayersMethod3(float speedMultiplier)
        {
            // Initial pause of 1 second, scaled by the multiplier.
            yield return new WaitForSeconds(1f / _speedMultiplier);

            //Find top scores
            int maxPipsInSection = 0;
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                if (PlayerData[i].TotalTraits > maxPipsInSection)
                {
                    maxPipsInSection = PlayerData[i].TotalTraits;
                }
            }
            // The loop runs over rows but reads data through each row's PlayerIndex; PlayerData is
            // still in player-number order, since the sort comes after all phases.
            for (int iterationIndex = 0; iterationIndex < maxPipsInSection; iterationIndex++)
            {
                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalTraits > iterationIndex)
                    {
                        IncreasePipCount(i);
                        SendPip(i, 0, TIMER_PER_PIP / _speedMultiplier, EndGameNameTemplates[i].TotalPoints);
                    }
                }

                // One sound per step, whatever the number of rows counting.
                MasterAudio.PlaySoundAndForget(SFX_PIP);
                yield return new WaitForSeconds(TIMER_PER_PIP / _speedMultiplier);

                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalTraits > iterationIndex)
                    {
                        DisplayScore(i);
                        // The circle shows step + 1, so it ends on that player's total for the
                        // category.
                        EndGameNameTemplates[i].TraitsCircleTotalText.text = (iterationIndex + 1).ToString();
                        // The running total across all types is passed as pipCount, so the texture
                        // keeps growing to the right from phase to phase.
                        UpdatePipStackTexture(EndGameNameTemplates[i], PlayerData[EndGameNameTemplates[i].PlayerIndex], 0, EndGameNameTemplates[i].TotalPoints, iterationIndex);
                        EndGameNameTemplates[i].TransferPip.enabled = false;
                    }
                }
            }
            yield return new WaitForSeconds(TIMER_BETWEEN_TYPES / _speedMultiplier);

            //Find top scores
            maxPipsInSection = 0;
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                if (PlayerData[i].TotalPopulation > maxPipsInSection)
                {
                    maxPipsInSection = PlayerData[i].TotalPopulation;
                }
            }
            // Population phase, same pattern with pip type 1.
            for (int iterationIndex = 0; iterationIndex < maxPipsInSection; iterationIndex++)
            {
                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalPopulation > iterationIndex)
                    {
                        IncreasePipCount(i);
                        SendPip(i, 1, TIMER_PER_PIP / _speedMultiplier, EndGameNameTemplates[i].TotalPoints);
                    }
                }

                MasterAudio.PlaySoundAndForget(SFX_PIP);
                yield return new WaitForSeconds(TIMER_PER_PIP / _speedMultiplier);

                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalPopulation > iterationIndex)
                    {
                        DisplayScore(i);
                        EndGameNameTemplates[i].PopulationCircleTotalText.text = (iterationIndex + 1).ToString();
                        UpdatePipStackTexture(EndGameNameTemplates[i], PlayerData[EndGameNameTemplates[i].PlayerIndex], 1, EndGameNameTemplates[i].TotalPoints, iterationIndex);
                        EndGameNameTemplates[i].TransferPip.enabled = false;
                    }
                }
            }
            yield return new WaitForSeconds(TIMER_BETWEEN_TYPES / _speedMultiplier);

            //Find top scores
            maxPipsInSection = 0;
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                if (PlayerData[i].TotalMeatFood > maxPipsInSection)
                {
                    maxPipsInSection = PlayerData[i].TotalMeatFood;
                }
            }
            // Meat phase, pip type 2.
            for (int iterationIndex = 0; iterationIndex < maxPipsInSection; iterationIndex++)
            {
                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalMeatFood > iterationIndex)
                    {
                        IncreasePipCount(i);
                        SendPip(i, 2, TIMER_PER_PIP / _speedMultiplier, EndGameNameTemplates[i].TotalPoints);
                    }
                }

                MasterAudio.PlaySoundAndForget(SFX_PIP);
                yield return new WaitForSeconds(TIMER_PER_PIP / _speedMultiplier);

                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalMeatFood > iterationIndex)
                    {
                        DisplayScore(i);
                        EndGameNameTemplates[i].MeatFoodCircleTotalText.text = (iterationIndex + 1).ToString();
                        UpdatePipStackTexture(EndGameNameTemplates[i], PlayerData[EndGameNameTemplates[i].PlayerIndex], 2, EndGameNameTemplates[i].TotalPoints, iterationIndex);
                        EndGameNameTemplates[i].TransferPip.enabled = false;
                    }
                }
            }
            yield return new WaitForSeconds(TIMER_BETWEEN_TYPES / _speedMultiplier);

            //Find top scores
            maxPipsInSection = 0;
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                if (PlayerData[i].TotalPlantFood > maxPipsInSection)
                {
                    maxPipsInSection = PlayerData[i].TotalPlantFood;
                }
            }
            // Plant phase, pip type 3.
            for (int iterationIndex = 0; iterationIndex < maxPipsInSection; iterationIndex++)
            {
                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalPlantFood > iterationIndex)
                    {
                        IncreasePipCount(i);
                        SendPip(i, 3, TIMER_PER_PIP / _speedMultiplier, EndGameNameTemplates[i].TotalPoints);
                    }
                }

                MasterAudio.PlaySoundAndForget(SFX_PIP);
                yield return new WaitForSeconds(TIMER_PER_PIP / _speedMultiplier);

                for (int i = 0; i < _numberOfPlayers; i++)
                {
                    if (PlayerData[EndGameNameTemplates[i].PlayerIndex].TotalPlantFood > iterationIndex)
                    {
                        DisplayScore(i);
                        EndGameNameTemplates[i].PlantFoodCircleTotalText.text = (iterationIndex + 1).ToString();
                        UpdatePipStackTexture(EndGameNameTemplates[i], PlayerData[EndGameNameTemplates[i].PlayerIndex], 3, EndGameNameTemplates[i].TotalPoints, iterationIndex);
                        EndGameNameTemplates[i].TransferPip.enabled = false;
                    }
                }
            }
            yield return new WaitForSeconds(2f / _speedMultiplier);

            // After sorting, PlayerData[i] is the player at rank i rather than player number i.
            // List.Sort is unstable, so a full tie on score, traits and population can come out in
            // either order.
            PlayerData.Sort(SortByScore);

            WinnerIsLocal = PlayerData[0].PlayerIndex == EvoManager.Instance.LocalPlayerIndex;

            // For each rank, finds the row showing that player and tweens it to that rank's y over
            // 1 s; this tween is not scaled by the multiplier.
            for (int i = 0; i < _numberOfPlayers; i++)
            {
                for (int j = 0; j < _numberOfPlayers; j++)
                {
                    if (PlayerData[i].PlayerIndex == EndGameNameTemplates[j].PlayerIndex)
                    {
                        EndGameNameTemplates[j].ParentTransform.DOAnchorPos(new Vector2(0f, 265f - (i * 160)), 1f);
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(2f / _speedMultiplier);
            if (WinnerIsLocal)
                FireworksSystem.gameObject.SetActive(true);
            // Badges go to ranks 0 to n-2, so last place gets none. Rank 0 plays the first sound,
            // rank 1 the second, and any other rank the third.
            for (int i = 0; i < _numberOfPlayers - 1; i++)
            {
                for (int j = 0; j < _numberOfPlayers; j++)
                {
                    if (PlayerData[i].PlayerIndex == EndGameNameTemplates[j].PlayerIndex)
                    {
                        MasterAudio.PlaySoundAndForget(i == 0 ? SFX_FIRST : (i == 1) ? SFX_SECOND : SFX_THIRD);
                        EndGameNameTemplates[j].RankingSprite.sprite = RankedSprites[i];
                        // The badge starts at 3x scale and shrinks to 1 over TIMER_BETWEEN_TYPES.
                        EndGameNameTemplates[j].RankingSprite.GetComponent<RectTransform>().localScale = Vector3.one * 3f;

                        EndGameNameTemplates[j].RankingSprite.enabled = true;
                        EndGameNameTemplates[j].RankingSprite.GetComponent<RectTransform>().DOScale(1f, TIMER_BETWEEN_TYPES);
                        break;
                    }
                }
                yield return new WaitForSeconds(.5f / _speedMultiplier);
            }

            FFButton.gameObject.SetActive(false);

            // Passes the multiplier given to EndGameTally, not a value raised by fast-forward.
            AutoSwitchToDiscoveriesTab(speedMultiplier);
        }

        /// <summary>
        /// In an online game that has started, this opens chat if it is closed. If chat is already
        /// open, or outside such a game, it checks for a scripted sequence: there it shows main
        /// menu only for sequence index 0, shows the new-game button and notifies the sequence
        /// manager. Otherwise it does nothing.
        /// </summary>
        public void OnEndGameAnimationsComplete()
        {
            if (PlatformManager.Instance.IsInGame && PlatformManager.Instance.HasGameStarted && !EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChat.IsChatOpen)
            {
                EvoManager.Instance.PlaySpaceController.UIController.PlaySpaceChatButton.OnChatClick();
            }
            else if (EvoManager.Instance.PlaySpaceController.IsScriptedSequence)
            {
                MainMenuButton.gameObject.SetActive(PlatformManager.Instance.SelectedSequenceIndex == 0);
                NewGameButton.gameObject.SetActive(true);
                EvoManager.Instance.PlaySpaceController.SequenceManager.OnEndGame();
            }
        }

        /// <summary>
        /// Comparing B to A sorts in descending order by total score, then traits, then population.
        /// Scores 20 (A) and 25 (B) give 25.CompareTo(20) = 1, so A goes after B.
        /// </summary>
        private static int SortByScore(EndGamePipTallyPlayerData playerA, EndGamePipTallyPlayerData playerB)
        {
            var returnResult = playerB.PlayerTotalScore.CompareTo(playerA.PlayerTotalScore);
            if (returnResult == 0)
            {
                returnResult = playerB.TotalTraits.CompareTo(playerA.TotalTraits);
                if (returnResult == 0)
                {
                    returnResult = playerB.TotalPopulation.CompareTo(playerA.TotalPopulation);
                }
            }

            return returnResult;
        }

        #region Final Scores and Discoveries Tabs

        /// <summary>
        /// Shows the scores content, hides discoveries and tells the discoveries tab it was
        /// deselected.
        /// </summary>
        public void OnFinalScoresTabClick()
        {
            FinalScoresContentParent.gameObject.SetActive(true);
            DiscoveriesContentParent.gameObject.SetActive(false);
            DiscoveriesTab.OnDeselectTab();
        }

        /// <summary>
        /// If the discoveries tab returns a tally sequence and the progression data reports a
        /// discovery loss or gain, this waits 5 / speedMultiplier seconds (5 s at 1x), switches to
        /// that tab and plays the tally, then calls OnEndGameAnimationsComplete. Otherwise it calls
        /// that method straight away.
        /// </summary>
        public void AutoSwitchToDiscoveriesTab(float speedMultiplier)
        {
            Sequence discoveriesTabTally = DiscoveriesTab.OnEndGameDiscoveriesTally(speedMultiplier);
            if (discoveriesTabTally != null && !EvoManager.Instance.PlaySpaceController.WorldSpaceUI.PlayerProgression.PlayerProgressionData.NoDiscoveryLossOrGain())
            {
                Sequence GameDiscoveryTabSwitchSequence = DOTween.Sequence();
                GameDiscoveryTabSwitchSequence.AppendInterval(5f / speedMultiplier);
                GameDiscoveryTabSwitchSequence.AppendCallback(() => DiscoveriesTab.OnButtonClick(true));
                GameDiscoveryTabSwitchSequence.Append(discoveriesTabTally);
                GameDiscoveryTabSwitchSequence.OnComplete(() => OnEndGameAnimationsComplete());
            }
            else
            {
                OnEndGameAnimationsComplete();
            }
        }

        /// <summary>
        /// Mirror of OnFinalScoresTabClick, showing discoveries and deselecting the scores tab.
        /// </summary>
        public void OnDiscoveriesTabClick()
        {
            FinalScoresContentParent.gameObject.SetActive(false);
            DiscoveriesContentParent.gameObject.SetActive(true);
            FinalScoresTab.OnDeselectTab();
        }

        public void OnShareClick()
        {
            StartCoroutine(ShareScreenshot());
        }

        /// <summary>
        /// Waits for the end of the frame so the frame is fully rendered before ReadPixels copies
        /// it. It then writes a PNG to the temporary cache, destroys the texture once encoded, and
        /// shares the file through NativeShare.
        /// </summary>
        IEnumerator ShareScreenshot()
        {
            yield return new WaitForEndOfFrame();

            // The name uses the local time to the second, so two shares in the same second write
            // to the same file.
            string filename = "share-" + System.DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";
            string screenshotPath = Path.Combine(Application.temporaryCachePath, filename);

            var width = Screen.width;
            var height = Screen.height;

            // RGB24 without mipmaps, sized to the full screen.
            Texture2D screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply();

            File.WriteAllBytes(screenshotPath, screenshot.EncodeToPNG());
            Object.Destroy(screenshot);

            NativeShare imageShare = new NativeShare();
            imageShare.AddFile(screenshotPath);

            imageShare.Share();
        }

        #endregion
    }
}
