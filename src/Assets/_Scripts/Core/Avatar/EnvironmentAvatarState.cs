/// <summary>
/// The three states an environment avatar can be in.
/// </summary>
public enum EnvironmentAvatarState
{
    Hidden,
    Revealed,
    Acting
}
