using System;
using System.Collections.Generic;

/// <summary>
/// Board of a long game as the server sends it. cellsData[i].index and chipsData[i].chipIndex are
/// i. Each player starts from a head cell and may take one chip from it per turn, or two when
/// twoChipsCanBeMovingFromHead is set; the house arrays list each player's home cells.
/// </summary>
[Serializable]
public class LongBackgammonBoardData
{
    public List<CellData> cellsData;
    public List<ChipData> chipsData;
    public int firstPlayerHeadIndex;
    public int secondPlayerHeadIndex;
    public int firstPlayerChipsRemovedFromTheHead;
    public int secondPlayerChipsRemovedFromTheHead;
    public bool twoChipsCanBeMovingFromHead;
    public int[] firstPlayerCellsIndicesOrder;
    public int[] secondPlayerCellsIndicesOrder;
    public int[] firstPlayerHouseIndices;
    public int[] secondPlayerHouseIndices;
    public int firstPlayerMovesCount;
    public int secondPlayerMovesCount;

    /// <summary>
    /// Chips, cells and the cells' move lists are copied, so moves tried on the copy leave this
    /// board as it is; the index arrays are shared, since nothing changes them.
    /// </summary>
    public LongBackgammonBoardData Copy()
    {
        LongBackgammonBoardData copy = (LongBackgammonBoardData)MemberwiseClone();
        copy.chipsData = new List<ChipData>();
        copy.cellsData = new List<CellData>();

        foreach (ChipData chip in chipsData)
        {
            copy.chipsData.Add(new ChipData { chipIndex = chip.chipIndex, chipColor = chip.chipColor, cellIndex = chip.cellIndex });
        }

        foreach (CellData cell in cellsData)
        {
            CellData cellCopy = cell.Copy();
            cellCopy.availableMoves = new List<List<ChipMove>>(cell.availableMoves);
            copy.cellsData.Add(cellCopy);
        }

        return copy;
    }

    /// <summary>
    /// Puts the chip on the top of a cell, or borne off for -1.
    /// </summary>
    public void MoveChipToCell(int chipIndex, int cellIndex)
    {
        ChipData chip = chipsData[chipIndex];

        if (chip.cellIndex >= 0)
        {
            cellsData[chip.cellIndex].chips.Remove(chipIndex);
        }

        if (cellIndex >= 0)
        {
            cellsData[cellIndex].chips.Add(chipIndex);
        }

        chip.cellIndex = cellIndex;
    }

    /// <summary>
    /// True when every chip of the player is in the player's house or borne off.
    /// </summary>
    public bool AllChipsInHouse(bool firstPlayer)
    {
        int chipColor = firstPlayer ? 0 : 1;
        int[] houseIndices = firstPlayer ? firstPlayerHouseIndices : secondPlayerHouseIndices;

        foreach (ChipData chip in chipsData)
        {
            if (chip.chipColor == chipColor && chip.cellIndex != -1 && Array.IndexOf(houseIndices, chip.cellIndex) == -1)
            {
                return false;
            }
        }

        return true;
    }
}
