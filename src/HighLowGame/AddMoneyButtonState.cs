namespace HighLowGame
{
    /// <summary>
    /// Look of the top-up button: Off when nothing can be added, Default for a manual top-up and
    /// AutoMove when money is added automatically.
    /// </summary>
    public enum AddMoneyButtonState
    {
        Off = 0,
        Default = 1,
        AutoMove = 2
    }
}
