/*
 * Runs AI-only games and gathers their statistics across many runs. Each frame it fires any
 * pending phase change, so games advance with no input. At game end SaveGameEndAIData adds each
 * AI's score, pairwise results, win count and the selected per-player stats into
 * PlatformManager.AISimulationData. Its keys are built from difficulty and personality, so values
 * accumulate from game to game. RestartSimulation then sets up a new game, while
 * PrintAISimulationDataAndCloseApplication also logs the data, writes it to a timestamped text
 * file and quits.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core.API;
using System.IO;
using Evo;
using System.Linq;

public class PlaySpaceBypass: MonoBehaviour
{
    // Stands in for the play space: phase changes go on as soon as they are available
    private void Update()
    {
        // The null check lets this run safely on frames before the API exists; the trigger fires
        // at most once per frame.
        if (EvoManager.Instance.EvoAPI != null && EvoManager.Instance.EvoAPI.IsWaitingForPhaseChangeTrigger())
            EvoManager.Instance.EvoAPI.TriggerNewPhaseChangeFromUI();
    }

    public void RestartSimulation()
    {
        SaveGameEndAIData();
        // Saving happens first and synchronously, so the finished game's players and scores are
        // read before the new game is set up.
        StartCoroutine(RestartGame());
    }
    IEnumerator RestartGame()
    {
        // Setup is deferred to the end of the current frame instead of running inside the caller.
        yield return new WaitForEndOfFrame();
        EvoManager.Instance.GameController.SetupSPGameFromScene();
    }
    public void PrintAISimulationDataAndCloseApplication()
    {
        // Saving first puts the last game into both the console output and the file.
        SaveGameEndAIData();

        foreach (var keyValuePair in PlatformManager.Instance.AISimulationData)
        {
            Debug.Log(keyValuePair.Key + " " + keyValuePair.Value.ToString());
        }

        CreateDataFile();

        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }

    /// <summary>Records all the Data from the end of the game</summary>
    void SaveGameEndAIData()
    {
        // Every value stored in AISimulationData is read back with an (int) cast, so each entry
        // must be a boxed int or the unboxing throws.
        var players = EvoManager.Instance.EvoAPI.Players;

        // When all AIs are of different difficulties, we want to keep track of the score difference of 
        //   the higher level AI relative to the lower level AI

        var AIDataDictionary = new Dictionary<string, object>();

        // We want to find the difference between scores of each AI player
        // The difference in scores
        int maxScore = 0;
        // Winner defaults: if no AI scores above 0, the win is credited to the Beginner_Balanced
        // key.
        AIDifficulty AIDiffWithMaxScore = AIDifficulty.Beginner;
        AIPersonality AIPersonalityWithMaxScore = AIPersonality.Balanced;
        bool allAIsSameDifficulty = EvoStatistics.AreAllAISameDifficulty(players);
        for (int i = 0; i < players.Count; i++)
        {
            var p1 = players[i];
            if (p1.IsAI())
            {
                AIPlayer ai1 = (AIPlayer)p1;

                int p1TotalScore = p1.GetTotalScore();

                // Two AIs with the same difficulty and personality share this key, so both scores
                // add into one total.
                string totalScoreStr = "AI_" + ai1.Difficulty.ToString() + "_" + ai1.Personality.ToString() + " total score";

                // Set the total score of the AI
                if (PlatformManager.Instance.AISimulationData.ContainsKey(totalScoreStr))
                {
                    // Adds this game's score to the total from earlier runs; on first sight the
                    // entry starts at this score.
                    PlatformManager.Instance.AISimulationData[totalScoreStr] = (int)PlatformManager.Instance.AISimulationData[totalScoreStr] + p1TotalScore;
                }
                else
                {
                    PlatformManager.Instance.AISimulationData[totalScoreStr] = p1TotalScore;
                }

                // if ai1 has the max score, assign it as the winner
                if (p1TotalScore > maxScore)
                {
                    // The strict comparison means a tie keeps the earlier player index as the
                    // winner.
                    maxScore = p1TotalScore;
                    AIDiffWithMaxScore = ai1.Difficulty;
                    AIPersonalityWithMaxScore = ai1.Personality;
                }

                // Pairs ai1 with every player, itself included, so each ordered index pair is
                // visited once per game. A pair is recorded only when the difficulties are not all
                // equal and EvoStatistics.IsAIHigherDifficulty holds for ai1 over p2.
                for (int j = 0; j < players.Count; j++)
                {
                    var p2 = players[j];
                    // Skip the statistics logging if all AIs are of the same difficulty
                    if (!allAIsSameDifficulty && p2.IsAI() && EvoStatistics.IsAIHigherDifficulty(ai1.Difficulty, ((AIPlayer)p2).Difficulty))
                    {
                        // score difference of ai1 with respect to ai2
                        // Difference calculation
                        string scoreDiffStr = "AI_" + ai1.Difficulty + "_" + ai1.Personality + " score difference vs AI_" + ((AIPlayer)p2).Difficulty + "_" + ((AIPlayer)p2).Personality;
                        int p2TotalScore = p2.GetTotalScore();
                        // Both totals go to EvoStatistics.AddOrReplaceValueOnDictionary under the
                        // pair's key in the local dictionary, not straight into the running data.
                        EvoStatistics.AddOrReplaceValueOnDictionary(AIDataDictionary, scoreDiffStr, p1TotalScore, p2TotalScore);
                    }
                    else if (!p2.IsAI())
                    {
                        // A human player reaches this branch once for each AI's inner loop, so one
                        // game can log it several times.
                        Debug.LogError("Umm what ? This is supposed to be an AI simulation");
                    }
                }
            }
        }
        // Merges this game's pairwise values into the running totals, adding to an existing key or
        // creating it.
        foreach (var keyValuePair in AIDataDictionary)
        {
            if (PlatformManager.Instance.AISimulationData.ContainsKey(keyValuePair.Key))
            {
                PlatformManager.Instance.AISimulationData[keyValuePair.Key] = (int)PlatformManager.Instance.AISimulationData[keyValuePair.Key] + (int)keyValuePair.Value;
            }
            else
            {
                PlatformManager.Instance.AISimulationData[keyValuePair.Key] = keyValuePair.Value;
            }
        }
        // For the player with highest points, let's store the data
        string AIWhoWonKey = "Number of Times AI_" + AIDiffWithMaxScore + "_" + AIPersonalityWithMaxScore + " won";
        // Counts one win per game for the winning difficulty and personality combination;
        // GetDataAsString later divides this count by the number of runs.
        if (PlatformManager.Instance.AISimulationData.ContainsKey(AIWhoWonKey))
        {
            PlatformManager.Instance.AISimulationData[AIWhoWonKey] = (int)PlatformManager.Instance.AISimulationData[AIWhoWonKey] + 1;
        }
        else
        {
            PlatformManager.Instance.AISimulationData[AIWhoWonKey] = 1;
        }
        // Per-player stats are added only after the score, pairwise and win entries, for each AI
        // player.
        AddStatisticsForPersonalities();
    }
    void AddStatisticsForPersonalities()
    {
        for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            var p1 = EvoManager.Instance.EvoAPI.Players[i];
            if (p1.IsAI())
            {
                AIPlayer ai1 = (AIPlayer)p1;
                AddStatisticsForPersonalities(ai1);
            }
        }
    }

    /// <summary>
    /// Adds each enabled statistic for one AI under a key made of its difficulty, personality and a
    /// label. Trait, new species, population added and watering hole food stats need
    /// ShowTraitStatistics. Food source and loss stats need ShowFeedingStatistics.
    /// </summary>
    void AddStatisticsForPersonalities(AIPlayer aiPlayer)
    {
        string prefix = string.Empty;
        var simInfo = EvoManager.Instance.GameController.GetSimulationInfo();
        var gameStat = EvoManager.Instance.GameController.GetGameStatistics();

        if (simInfo.ShowTraitStatistics)
        {
            // Trait logging
            int traitIndex = 0;
            // traitIndex follows the CardType enumeration order that SimulationInfo uses to build
            // LogTraitAddedCount. It also advances for Null and Hidden, so each flag stays aligned
            // with its card.
            foreach (CardType card in Enum.GetValues(typeof(CardType)))
            {
                if (card != CardType.Null && (card != CardType.Hidden) && simInfo.LogTraitAddedCount[traitIndex] == true)
                {
                    // Cards with no matching stat return EvoStat.Null and are skipped even when
                    // selected.
                    var stat = CardTypeToEvoStat(card);
                    if (stat != EvoStat.Null)
                    {
                        // For example, a Beginner Balanced AI with Horns gives the key
                        // "AI_Beginner_Balanced Horns Trait-".
                        prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " " + card.ToString() + " Trait-";
                        AddStatistic(aiPlayer.PlayerNum, stat, prefix);
                    }
                }
                traitIndex++;
            }
            // New species logging
            if (simInfo.NewSpeciesCreated)
            {
                // Each key ends in a label and a dash. AddStatistic adds to it, so repeated games
                // sum under the same key.
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " New Species-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedSpecies, prefix);
            }

            // Population
            if (simInfo.PopAdded)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Pop Added-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedPopulation, prefix);
            }

            // Food Gain
            if (simInfo.FoodAddedToWH)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food Added to WH-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerPlayedFood, prefix);
            }
        }

        // Feeding Statistics
        if (simInfo.ShowFeedingStatistics)
        {

            // Each food source is logged only if its own flag is set; SelectAllFeedingStatistics
            // turns all eight on or off together.
            if (simInfo.FoodFromPlants)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food (Plant)-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedPlantFood, prefix);
            }
            if (simInfo.FoodFromMeat)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food (Meat)-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedMeatFood, prefix);
            }
            if (simInfo.FoodFromCarnivoreAttacks)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Carnivore Attacks-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromRegularCarnivoreAttacks, prefix);
            }
            if (simInfo.FoodFromIntelligentAttacks)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Intelligent Attacks-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromIntelligentCarnivoreAttacks, prefix);
            }
            if (simInfo.FoodFromIntelligence)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Intelligence-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromIntelligence, prefix);
            }
            if (simInfo.FoodFromLongNeck)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Long Necks-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromLongNeck, prefix);
            }
            if (simInfo.FoodFromScavenger)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Scavengers-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromScavenger, prefix);
            }
            if (simInfo.FoodFromWateringHole)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Food From Watering Hole-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerGainedFoodFromWateringHole, prefix);
            }

            // Species and Population Loss
            if (simInfo.PopLossFromStarvation)
            {
                // Population and species losses sit inside the feeding block, so they are logged
                // only when ShowFeedingStatistics is true.
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Pop loss from Starvation-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerStarvedPopulation, prefix);
            }

            if (simInfo.PopLossFromCarniAttacks)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Pop loss from Carnivore Attacks-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerLostPopulationToCarnivore, prefix);
            }

            if (simInfo.PopLossFromHornsAttacks)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Pop loss from Horns-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerLostPopulationToHorns, prefix);
            }

            if (simInfo.SpeciesLossFromAttacks)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Species extinct from Carnivore Attacks-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerLostSpeciesToCarnivore, prefix);
            }
            if (simInfo.SpeciesLossFromStarvation)
            {
                prefix = "AI_" + aiPlayer.Difficulty.ToString() + "_" + aiPlayer.Personality.ToString() + " Species extinct from Starvation-";
                AddStatistic(aiPlayer.PlayerNum, EvoStat.PlayerLostSpeciesToStarvation, prefix);
            }
        }
    }

    /// <summary>
    /// Maps a trait card to the stat counting how often it was played. Insectivore, Timid,
    /// Trampling and any card not listed map to EvoStat.Null, which the caller skips.
    /// </summary>
    public static EvoStat CardTypeToEvoStat(CardType cardType)
    {
        switch (cardType)
        {
            case CardType.Ambush:
                return EvoStat.PlayerPlayedAmbush;
            case CardType.Burrowing:
                return EvoStat.PlayerPlayedBurrowing;
            case CardType.Carnivore:
                return EvoStat.PlayerPlayedCarnivore;
            case CardType.Climbing:
                return EvoStat.PlayerPlayedClimbing;
            case CardType.CoOperation:
                return EvoStat.PlayerPlayedCooperation;
            case CardType.DefensiveHerding:
                return EvoStat.PlayerPlayedDefensiveHerding;
            case CardType.FatTissue:
                return EvoStat.PlayerPlayedFatTissue;
            case CardType.Fertile:
                return EvoStat.PlayerPlayedFertile;
            case CardType.Foraging:
                return EvoStat.PlayerPlayedForaging;
            case CardType.HardShell:
                return EvoStat.PlayerPlayedHardShell;
            case CardType.Horns:
                return EvoStat.PlayerPlayedHorns;
            case CardType.Insectivore:
                return EvoStat.Null;
            case CardType.Intelligence:
                return EvoStat.PlayerPlayedIntelligence;
            case CardType.LongNeck:
                return EvoStat.PlayerPlayedLongNeck;
            case CardType.PackHunting:
                return EvoStat.PlayerPlayedPackHunting;
            case CardType.Scavenger:
                return EvoStat.PlayerPlayedScavenger;
            case CardType.Symbiosis:
                return EvoStat.PlayerPlayedSymbiosis;
            case CardType.Timid:
                return EvoStat.Null;
            case CardType.Trampling:
                return EvoStat.Null;
            case CardType.WarningCall:
                return EvoStat.PlayerPlayedWarningCall;
            default:
                return EvoStat.Null;
        }
    }

    /// <summary>
    /// key is the full dictionary key, not only a prefix.
    /// </summary>
    private void AddStatistic(int playerNum, EvoStat stat, string key)
    {
        // This is the value logged for this game only; the running total comes from adding it to
        // earlier runs below.
        int logValue = EvoManager.Instance.GameController.GetGameStatistics().GetLoggedStat(playerNum, stat);

        if (PlatformManager.Instance.AISimulationData.ContainsKey(key))
        {
            PlatformManager.Instance.AISimulationData[key] = (int)PlatformManager.Instance.AISimulationData[key] + logValue;
        }
        else
        {
            PlatformManager.Instance.AISimulationData[key] = logValue;
        }
    }

    /// <summary>
    /// Writes the GetDataAsString report to a new file under the temporary cache path, named by the
    /// current local time.
    /// </summary>
    void CreateDataFile()
    {
        // dir to store the file
        var dir = Application.temporaryCachePath + "/AI Simulation data/";
        // Create the directory if it doesn't already exist
        if (!Directory.Exists(dir))
        {
            // Creates the folder on first use; CreateDirectory also creates any missing parent
            // folders.
            Directory.CreateDirectory(dir);
        }
        string fileName = dir + GetTimestamp(DateTime.Now) + ".txt";

        // File.Create leaves an open handle, which must be closed before WriteAllText opens the
        // same path.
        FileStream fs = File.Create(fileName);
        fs.Close();

        File.WriteAllText(fileName, GetDataAsString());
    }
    string GetDataAsString()
    {
        string logValue = string.Empty;

        // The header gives the build version, the number of runs and each player slot's difficulty
        // and personality.
        logValue += "Version : " + Application.version + Environment.NewLine;
        logValue += "Total Simulations Run : " + PlatformManager.Instance.SimulationsRun + Environment.NewLine;
        logValue += "Total AIs : " + EvoManager.Instance.TotalPlayers + Environment.NewLine;

        // Every player index below TotalPlayers must hold an AIPlayer, or the cast throws
        // InvalidCastException.
        for(int player = 0; player < EvoManager.Instance.TotalPlayers; player ++)
        {
            AIPlayer AI = (AIPlayer)EvoManager.Instance.EvoAPI.Players[player];
            logValue += "Player " + player + " : " + AI.Difficulty + "_" + AI.Personality + Environment.NewLine;
        }

        logValue += Environment.NewLine;

        // Walks every difficulty and personality combination; only the combinations that actually
        // played have keys. The same pass sums all totals into totalAIScores for the score shares
        // below.
        int totalAIScores = 0;
        // Let's get a ratio of times AI won
        foreach (AIDifficulty d in Enum.GetValues(typeof(AIDifficulty)))
        {

            foreach (AIPersonality p in Enum.GetValues(typeof(AIPersonality)))
            {

                string winCountKey = "Number of Times AI_" + d + "_" + p + " won";

                if (PlatformManager.Instance.AISimulationData.ContainsKey(winCountKey))
                {
                    int winCount = (int)PlatformManager.Instance.AISimulationData[winCountKey];
                    // The win ratio is wins divided by runs; for example, 3 wins in 10 runs gives
                    // 0.3.
                    float winCountRatio = ((float)winCount) / (PlatformManager.Instance.SimulationsRun);

                    logValue += "AI " + d + "_" + p + " win ratio : " + winCountRatio + Environment.NewLine;
                }
                string totalScoreKey = "AI_" + d + "_" + p + " total score";
                if (PlatformManager.Instance.AISimulationData.ContainsKey(totalScoreKey))
                {
                    totalAIScores += (int)PlatformManager.Instance.AISimulationData[totalScoreKey];
                }
            }
        }

        // print the points of each AI
        foreach (AIDifficulty d in Enum.GetValues(typeof(AIDifficulty)))
        {
            foreach (AIPersonality p in Enum.GetValues(typeof(AIPersonality)))
            {
                string totalScoreKey = "AI_" + d + "_" + p + " total score";
                if (PlatformManager.Instance.AISimulationData.ContainsKey(totalScoreKey))
                {
                    int totalAIScore = (int)PlatformManager.Instance.AISimulationData[totalScoreKey];
                    // This is the combination's share of all points; for example, 120 of 400 gives
                    // 0.3. If nothing was scored at all, 0f/0 gives NaN.
                    float aiTotalScoreRatio = ((float)totalAIScore) / totalAIScores;

                    logValue += Environment.NewLine + "AI " + d + "_" + p + " score ratio : " + aiTotalScoreRatio;
                }
            }
        }


        logValue += Environment.NewLine + Environment.NewLine + "Total points scored in the simulation : " + totalAIScores + Environment.NewLine;

        // Lists every entry with its per-run average; for example, a total of 50 over 10 runs
        // prints "50(5)". The int value is cast to float before dividing, so the average keeps its
        // fraction.
        foreach (var keyValuePair in PlatformManager.Instance.AISimulationData)
        {
            int value = (int)keyValuePair.Value;

            float ratio = ((float)value / PlatformManager.Instance.SimulationsRun);
            logValue += keyValuePair.Key + " " + value.ToString() + "(" + ratio + ")" + Environment.NewLine;
        }

        return logValue;
    }

    public static string GetTimestamp(DateTime value)
    {
        // The digits run from year down to ten-thousandths of a second, so file names sort in time
        // order.
        return value.ToString("yyyyMMddHHmmssffff");
    }
}
