using System;
using System.Collections.Generic;

namespace ShortBackgammon
{
    /// <summary>
    /// Board of a short game as the server sends it. cellsData[i].index and chipsData[i].chipIndex
    /// are i. The house arrays list each player's home cells, where that player bears off.
    /// </summary>
    [Serializable]
    public class ShortBackgammonBoardData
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
        public ShortBackgammonBoardData Copy()
        {
            ShortBackgammonBoardData copy = (ShortBackgammonBoardData)MemberwiseClone();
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
        /// Puts the chip on the top of a cell, or borne off for -1, or on the bar for -2. A single
        /// chip of the other colour on the target cell is hit and goes to the bar.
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
                List<int> chips = cellsData[cellIndex].chips;
                if (chips.Count == 1 && chipsData[chips[0]].chipColor != chip.chipColor)
                {
                    chipsData[chips[0]].cellIndex = -2;
                    chips.Clear();
                }
                chips.Add(chipIndex);
            }

            chip.cellIndex = cellIndex;
        }

        /// <summary>
        /// True when every chip of the player is in the player's house or borne off; a chip on the
        /// bar is not.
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
}
