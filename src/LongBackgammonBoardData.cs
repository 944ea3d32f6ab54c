using System;

/// <summary>
/// Board of a long game as the server sends it. Each player starts from a head cell and may take
/// one chip from it per turn, or two when twoChipsCanBeMovingFromHead is set.
/// </summary>
[Serializable]
public class LongBackgammonBoardData : BackgammonBoardData
{
    public int firstPlayerHeadIndex;
    public int secondPlayerHeadIndex;
    public int firstPlayerChipsRemovedFromTheHead;
    public int secondPlayerChipsRemovedFromTheHead;
    public bool twoChipsCanBeMovingFromHead;
    public int firstPlayerMovesCount;
    public int secondPlayerMovesCount;

    public LongBackgammonBoardData Copy()
    {
        return (LongBackgammonBoardData)CopyBoard();
    }
}
