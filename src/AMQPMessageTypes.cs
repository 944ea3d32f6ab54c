/// <summary>
/// Action ids a game client sends that AMQPMessagesCodes does not list.
/// </summary>
public enum AMQPMessageTypes
{
    /// <summary>
    /// The client found the opponent's random numbers or moves inconsistent; content holds a
    /// PlayerWarningResults value.
    /// </summary>
    PlayerWarning = 1041
}
