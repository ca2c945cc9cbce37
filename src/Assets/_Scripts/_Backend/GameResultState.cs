using System;

/// <summary>
/// Result of a finished single player game, sent to the backend for the ranking
/// (kept in the save file while offline).
/// </summary>
[Serializable]
public class GameResultState
{
    public int PlayerCount;
    public int PlayerScore;
    public int PlayerTrait;
    public int PlayerPop;

    public string AIOneDifficulty;
    public int AIOneScore;
    public int AIOneTrait;
    public int AIOnePop;

    public string AITwoDifficulty;
    public int AITwoScore;
    public int AITwoTrait;
    public int AITwoPop;

    public string AIThreeDifficulty;
    public int AIThreeScore;
    public int AIThreeTrait;
    public int AIThreePop;
}
