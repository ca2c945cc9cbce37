namespace Core.API
{
    /// <summary>
    /// Kind of game being played; stored as an int in GameState.GameFormat.
    /// Names used for the same kind of game are aliases of one value.
    /// </summary>
    public enum GameFormat
    {
        SP_New,
        SP = SP_New,
        SinglePlayer = SP_New,
        Single_Player = SP_New,
        Classic = SP_New,
        SP_Reload,
        MP,
        MP_Reload,
        Simulation,
        SP_SIM = Simulation,
        Simulation_No_PlaySpace,
        Scenario,
        ChangeGame = Scenario,
        Scenario_Reload,
        ChangeGameReload = Scenario_Reload,
        Scenario_Tool,
        Sequence,
        Sequence_Reload,
        SequenceReload = Sequence_Reload,
        Challenge,
        SP_Challenge = Challenge,
        // The creature creator's name for the single-player game (its other users call it Classic)
        Idle = SP_New
    }
}
