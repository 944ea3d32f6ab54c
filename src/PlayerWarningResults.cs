/// <summary>
/// What a PlayerWarning reports; each value is the ShortBackgammonEndGameReason the game ends with
/// for that fault.
/// </summary>
public enum PlayerWarningResults
{
    FailedMovesCheck = 12,
    FailedNumbersComparison = 13,
    RngHashDoesNotMatch = 14,
    FailedRngNumbersReplacement = 16
}
