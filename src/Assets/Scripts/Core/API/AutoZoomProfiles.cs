/// <summary>
/// Automatic zoom of the play-space camera; the value is the settings dropdown index.
/// </summary>
public enum AutoZoomProfiles
{
    AllPlayers,
    YourPlayer,
    PhoneLandscape,
    LowResPC
}
