/// <summary>
/// Two movement axes; X is the default zero value.
/// </summary>
public enum MovementAxis
{
    X,
    Y
}
