/// <summary>
/// One chip of the board data. chipColor 0 is the first player's and 1 the second's; a cellIndex of
/// -1 means the chip is borne off and -2 that it is on the bar.
/// </summary>
[System.Serializable]
public class ChipData
{
    public int chipIndex;
    public int chipColor;
    public int cellIndex;
}
