using System;
using System.Collections.Generic;

namespace ShortBackgammon
{
    /// <summary>
    /// Board of a short game as the server sends it. A chip on the bar has cellIndex -2.
    /// </summary>
    [Serializable]
    public class ShortBackgammonBoardData : BackgammonBoardData
    {
        public ShortBackgammonBoardData Copy()
        {
            return (ShortBackgammonBoardData)CopyBoard();
        }

        /// <summary>
        /// Also takes -2, the bar. A single chip of the other colour on the target cell is hit and
        /// goes to the bar.
        /// </summary>
        public override void MoveChipToCell(int chipIndex, int cellIndex)
        {
            if (cellIndex >= 0)
            {
                List<int> chips = cellsData[cellIndex].chips;
                if (chips.Count == 1 && chipsData[chips[0]].chipColor != chipsData[chipIndex].chipColor)
                {
                    chipsData[chips[0]].cellIndex = -2;
                    chips.Clear();
                }
            }
            base.MoveChipToCell(chipIndex, cellIndex);
        }
    }
}
