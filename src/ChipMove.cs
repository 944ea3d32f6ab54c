/*
 * Serializable record of one move: the start cell, the end cell and the die value used; ToString
 * prints all three.
 */
using UnityEngine;
using System;

[Serializable]
public class ChipMove
{
    public int startCell;
    public int endCell;
    public int diceNumber;

    public ChipMove(int startCell, int endCell, int diceNumber)
    {
        this.startCell = startCell;
        this.endCell = endCell;
        this.diceNumber = diceNumber;
    }

    public override string ToString()
    {
        return $"Start cell: {startCell}, End cell: {endCell}, Dice: {diceNumber}";
    }
}
