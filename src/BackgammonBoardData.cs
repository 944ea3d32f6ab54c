using System;
using System.Collections.Generic;

/// <summary>
/// What the short and long boards share, as the server sends it. cellsData[i].index and
/// chipsData[i].chipIndex are i; the house arrays list each player's home cells and the order
/// arrays the cells in the order each player moves through them.
/// </summary>
[Serializable]
public class BackgammonBoardData
{
    public List<ChipData> chipsData;
    public List<CellData> cellsData;
    public int[] firstPlayerHouseIndices;
    public int[] secondPlayerHouseIndices;
    public int[] firstPlayerCellsIndicesOrder;
    public int[] secondPlayerCellsIndicesOrder;

    /// <summary>
    /// Chips, cells and the cells' move lists are copied, so moves tried on the copy leave this
    /// board as it is; the index arrays are shared, since nothing changes them.
    /// </summary>
    protected BackgammonBoardData CopyBoard()
    {
        BackgammonBoardData copy = (BackgammonBoardData)MemberwiseClone();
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
    public virtual void MoveChipToCell(int chipIndex, int cellIndex)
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
    /// True when every chip of the player is in the player's house or borne off; a chip on the bar
    /// is not.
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
