/*
 * Fills the end-of-game screen. InitializeView stores each player's avatar. UpdateScores then
 * builds one GameEndData per EvoAPI player, ranks the entries, decides whether the local player
 * won and shows one label row per ranked entry. A win needs a total at least equal to the
 * leader's, and passing the check for the active WinCondition, which also sets the GameComplete
 * text. The buttons reload the play space or load the main menu, or, in sequence mode, forward
 * option 0, 1 or 2 to the SequenceManager. InitializeView must run before UpdateScores, which
 * reads the stored avatars by position.
 */
using System.Collections.Generic;
using UnityEngine;
using Evo.PlaySpace;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Core.API;

namespace Evo.PlaySpace
{
    public class GameOverView : MonoBehaviour
    { 
        public TextMeshProUGUI GameComplete;
        public List<TextMeshProUGUI> gameData;
        public List<GameObject> PlayerLabels;
        public List<Image> PlayerAvatars;
        public List<TextMeshProUGUI> PlayerNames;
        public List<TextMeshProUGUI> PlayerTotals;
        public List<TextMeshProUGUI> PlayerFoodScores;
        public List<TextMeshProUGUI> PlayerTraitScores;
        public List<TextMeshProUGUI> PlayerPopulationScores;
        public Button RestartButton;
        public Button MainMenuButton;
        public Button ExtraButton;
        /// <summary>
        /// Filled by UpdateScores and sorted best-first, so entry 0 is the leader used for the win
        /// check.
        /// </summary>
        [HideInInspector] public List<GameEndData> GameEndData = new List<GameEndData>();

        /// <summary>
        /// Avatar ids in the order InitializeView received the players. UpdateScores reads them by
        /// the same position as EvoAPI.Players, so both lists need the same player order.
        /// </summary>
        private List<int> _playerAvatars = new List<int>();
        private bool _hasWon = false;

        public void InitializeView(List<PlayerState> players)
        {
            for (int i = 0; i < players.Count; ++i)
            {
                _playerAvatars.Add(players[i].Avatar);
            }
        }

        public void OnRestartGameClick()
        {
            // In sequence mode each button selects its own option index (0 here, 1 for the main
            // menu button, 2 for the extra button), matching the OptionTexts order whose sprites
            // UpdateScores put on the buttons.
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(0);
            }
            else
            {
                PlatformManager.Instance.ReloadPlaySpace();
            }            
        }

        public void OnMainMenuClick()
        {
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(1);
            }
            else
            {
                PlatformManager.Instance.LoadMainMenu();
            }
        }

        public void OnExtraClick()
        {
            // Outside sequence mode this button does nothing.
            if (EvoManager.Instance.PlaySpaceController.IsSequenceMode)
            {
                EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(2);
            }
        }

        private void OnEnable() 
        {            
        }

        public void UpdateScores()
        {
            // Sprite file names come from localizing each option text plus a _Default or _Hover
            // suffix, so the art picked can differ by language. At least two option texts are
            // needed for the first two buttons.
            if (EvoManager.Instance.PlaySpaceController.IsScriptedSequence)
            {
                List<string> optionTexts = EvoManager.Instance.PlaySpaceController.SequenceManager.OptionTexts;
                RestartButton.image.sprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[0] + "_Default"));
                // A new SpriteState sets only the highlighted sprite; its other states stay unset.
                RestartButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[0] + "_Hover")) };
                MainMenuButton.image.sprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[1] + "_Default"));
                MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[1] + "_Hover")) };
                // The extra button is only switched on for a third option; nothing here switches
                // it off.
                if (optionTexts.Count > 2)
                {
                    ExtraButton.gameObject.SetActive(true);
                    ExtraButton.image.sprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[2] + "_Default"));
                    ExtraButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("ScriptedSequence/UI/Buttons/" + LocalizationManager.GetTermTranslation(optionTexts[2] + "_Hover")) };
                }
            }

            List<IPlayer> locals = EvoManager.Instance.EvoAPI.Players;
            // localIndex advances once per player, in step with i, pairing each player with the
            // avatar stored at the same position.
            int localIndex = 0;
            for (int i = 0; i < locals.Count; ++i)
            {
                IPlayer local = locals[i];
                // PlayerNum is zero-based, so player 0 is shown as "Player 1: " followed by the
                // name.
                string playerName = "Player " + (local.PlayerNum + 1) + ": " + local.PlayerName;
                GameEndData.Add(
                    new GameEndData(
                        playerName,
                        _playerAvatars[localIndex++],
                        local.GetTotalScore(),
                        local.GetFoodOnFoodBag(),
                        local.GetPopulationOnAllSpecies(),
                        local.GetTraitsOnAllSpecies()));
            }

            // Sorting must come before the win check, which reads the leader at index 0.
            SortData();

            // A tie counts as winning on score: a local total of 15 against a leader's 15 wins,
            // while 14 does not.
            _hasWon = EvoManager.Instance.EvoAPI.GetLocalPlayer().GetTotalScore() >= GameEndData[0].Total;

            // The WinCondition is checked only when the score test passed; otherwise GameComplete
            // keeps its current text.
            if (_hasWon)
            {
                WinCondition remoteCondition = EvoManager.Instance.EvoAPI.WinCondition;
                int localFactor = EvoManager.Instance.EvoAPI.WinFactor;
                // True here, since this block runs only when _hasWon held. It keeps that result
                // while _hasWon is overwritten below.
                bool playerCanWin = _hasWon;

                EvoStatistics stats = EvoManager.Instance.GameController.GetGameStatistics();

                // Each case can only turn a win into a loss; a condition not listed keeps the
                // score-based result.
                switch (remoteCondition)
                {
                    case WinCondition.Vegetarian: 
                        _hasWon = _hasWon && !stats.DidPlayerEatMeatFood(
                            EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum);
                        if (playerCanWin)
                        {
                            GameComplete.SetText(_hasWon ? "Only Plant Food Eaten" : "Meat Food Was Eaten");
                        }

                        break;
                    case WinCondition.MeatLover: 
                        _hasWon = _hasWon && !stats.DidPlayerEatPlantFood(
                            EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum);
                        if (playerCanWin)
                        {
                            GameComplete.SetText(_hasWon ? "Only Meat Food Eaten" : "Plant Food Was Eaten");
                        }

                        break;
                    case WinCondition.SelfSufficient: 
                        _hasWon = _hasWon && !stats.DidPlayerEatFromWateringHole(
                            EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum);
                        if (playerCanWin)
                        {
                            GameComplete.SetText(_hasWon ? "Self Sufficent" : "Ate from Watering Hole");    
                        }
                        break;
                    case WinCondition.NoAttack: 
                        _hasWon = _hasWon && !stats.WasPlayerAttackedByCarnivore(
                            EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum);
                        if (playerCanWin)
                        {
                            GameComplete.SetText(_hasWon ? "Never Attacked" : "Attacked by Carnivore"); 
                        }
                        break;
                    // Needs a total population of at least WinFactor: with a factor of 8, a
                    // population of 7 fails and 8 passes.
                    case WinCondition.Fertile:
                        _hasWon = _hasWon && !(EvoManager.Instance.EvoAPI.GetLocalPlayer().GetPopulationOnAllSpecies()
                                               < localFactor);
                        if (playerCanWin)
                        {
                            GameComplete.SetText(_hasWon ? "Population Met" : "Not Enough Population");   
                        }

                        break;
                }
            }

            // Rows are filled in ranked order, so row 0 shows the leader.
            for (int i = 0; i < GameEndData.Count; ++i)
            {
                ShowScores(i, GameEndData[i]);
            }

            // Rows beyond the player count are hidden; 3 players on a four-row layout hide row 3.
            for (int i = EvoManager.Instance.EvoAPI.Players.Count; i < PlayerLabels.Count; ++i)
            {
                PlayerLabels[i].SetActive(false); 
            }
        }

        /// <summary>
        /// Ranks entries best-first by swapping. A higher Total comes first, ties go to the higher
        /// TraitScore, then to the higher PopulationScore. Totals 10, 12, 12 with traits 3, 1, 4
        /// end as 12/4, 12/1, 10/3.
        /// </summary>
        private void SortData()
        {
            for (int i = 0; i < GameEndData.Count; ++i)
            {
                for (int j = i + 1; j < GameEndData.Count; ++j)
                {
                    if (GameEndData[i].Total < GameEndData[j].Total || 
                        (GameEndData[i].Total == GameEndData[j].Total && GameEndData[i].TraitScore < GameEndData[j].TraitScore) ||
                        (GameEndData[i].Total == GameEndData[j].Total && GameEndData[i].TraitScore == GameEndData[j].TraitScore && GameEndData[i].PopulationScore < GameEndData[j].PopulationScore) )
                    {
                        GameEndData t_ScoreReport = GameEndData[j];
                        GameEndData[j] = GameEndData[i];
                        GameEndData[i] = t_ScoreReport;
                    }
                }
             }
        }

        /// <summary>
        /// Writes one entry into UI row index and activates that row, so every UI list needs at
        /// least index+1 items. The avatar sprite uses the omnivore type, variant 0, of the stored
        /// avatar index.
        /// </summary>
        private void ShowScores(int index, GameEndData gameEndData)
        {
            PlayerLabels[index].SetActive(true);

            PlayerAvatars[index].sprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite(gameEndData.AvatarIndex, AvatarType.Omnivore, 0);

            // Each line reads as label and value, such as "Total: 12".
            string scoreFormat = "{0}: {1}";            
            PlayerNames[index].text = gameEndData.PlayerName;
            PlayerTotals[index].text = string.Format(scoreFormat, "Total", gameEndData.Total);
            PlayerFoodScores[index].text = string.Format(scoreFormat, "Food", gameEndData.FoodScore);
            PlayerTraitScores[index].text = string.Format(scoreFormat, "Traits", gameEndData.TraitScore);
            PlayerPopulationScores[index].text = string.Format(scoreFormat, "Population", gameEndData.PopulationScore);
        }

        private void HideScore(int index)
        {
            PlayerLabels[index].SetActive(false);
        }
    }
}
