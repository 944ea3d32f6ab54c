/*
 * Serializable wrapper around one die value, matched by Value in the move search.
 */
using System;

[System.Serializable]
public class DiceNumber
{
    public int Value;

    public DiceNumber(int value)
    {
        Value = value;
    }
}
