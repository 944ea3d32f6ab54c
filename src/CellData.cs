/*
 * Serializable state of one board cell: the chip indices stacked in it, with the last entry as the
 * top chip, plus the move chains from it that the mandatory-move search reads.
 */
using System.Collections.Generic;

[System.Serializable]
public class CellData
{
    //индекс
    public int index;

    //коллекция индексов фишек, находящихся в ячейке
    public List<int> chips;

    public bool IsEmpty
    {
        get
        {
            return chips == null || chips.Count == 0;
        }
    }

    public int LastChipIndex
    {
        get
        {
            // Returns -1 when chips is null or empty.
            if (IsEmpty) return -1;

            return chips[chips.Count - 1];
        }
    }

    //доступные ходы из этой ячейки (цепочки перемещений)
    public List<List<ChipMove>> availableMoves = new List<List<ChipMove>>();

    public CellData()
    {
    }

    public CellData(int index, List<int> chips)
    {
        this.index = index;
        this.chips = chips;
    }

    public CellData Copy()
    {
        // chips must not be null here. The chip list is copied, but availableMoves is the same
        // list object, so changing moves on the copy also changes them on the original.
        List<int> newChips = new List<int>(chips);

        return new CellData(index, newChips)
        {
            availableMoves = availableMoves
        };
    }
}
