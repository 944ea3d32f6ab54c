using System.Collections.Generic;
using System.Linq;
using ShortBackgammon;
using Xunit;

/// <summary>
/// The long backgammon rules that a long game's highlights rest on, and the loss factors of both
/// games. Colour 0 starts on its head at cell 0 and moves to 23, bearing off from [18..23]; colour 1
/// starts on its head at cell 12 and moves through 23 to 11, bearing off from [6..11].
/// </summary>
public class LongBackgammonRulesTests
{
    private static LongBackgammonBoardData Board(params (int color, int cell, int count)[] stacks)
    {
        return ShortBackgammonRulesTests.Fill(new LongBackgammonBoardData
        {
            firstPlayerCellsIndicesOrder = Enumerable.Range(0, 24).ToArray(),
            secondPlayerCellsIndicesOrder = Enumerable.Range(12, 12).Concat(Enumerable.Range(0, 12)).ToArray(),
            firstPlayerHouseIndices = new[] { 18, 19, 20, 21, 22, 23 },
            secondPlayerHouseIndices = new[] { 6, 7, 8, 9, 10, 11 },
            firstPlayerHeadIndex = 0,
            secondPlayerHeadIndex = 12,
        }, stacks);
    }

    private static List<DiceNumber> Dice(params int[] values)
    {
        return values.Select(v => new DiceNumber(v)).ToList();
    }

    private static string FirstMoves(List<List<ChipMove>> chains)
    {
        return string.Join(" ", chains.Select(c => c[0].startCell + ">" + c[0].endCell + ":" + c[0].diceNumber));
    }

    [Fact]
    public void OneChipLeavesTheHeadPerTurnUnlessTwoMay()
    {
        var board = Board((0, 0, 15), (1, 12, 15));
        Assert.True(LongBackgammonRules.FindAvailableMoves(board, Dice(3, 5), true, 0, out var chains));
        Assert.Equal("0>3:3 0>5:5", FirstMoves(chains));

        board.firstPlayerChipsRemovedFromTheHead = 1;
        Assert.False(LongBackgammonRules.FindAvailableMoves(board, Dice(3, 5), true, 0, out _));
        board.twoChipsCanBeMovingFromHead = true;
        Assert.True(LongBackgammonRules.FindAvailableMoves(board, Dice(3, 5), true, 0, out _));
    }

    [Fact]
    public void AWallOfSixWithNoOpponentChipAheadOfItNeedsAnotherDieAfterIt()
    {
        // Points 1 to 5 held, the 6 from the head would make the sixth; colour 1 is all behind it.
        var wall = Board((0, 0, 10), (0, 1, 1), (0, 2, 1), (0, 3, 1), (0, 4, 1), (0, 5, 1), (1, 12, 15));
        Assert.False(LongBackgammonRules.FindAvailableMoves(wall, Dice(6), true, 0, out _));

        // With a colour 1 chip past the wall, it traps nothing.
        var passed = Board((0, 0, 10), (0, 1, 1), (0, 2, 1), (0, 3, 1), (0, 4, 1), (0, 5, 1), (1, 12, 14), (1, 8, 1));
        Assert.True(LongBackgammonRules.FindAvailableMoves(passed, Dice(6), true, 0, out var chains));
        Assert.Equal("0>6:6", FirstMoves(chains));
    }

    [Fact]
    public void BearingOffTakesAHigherDieOnlyFromTheFarthestPoint()
    {
        var board = Board((0, 20, 1), (0, 22, 14), (1, 10, 15));
        Assert.True(LongBackgammonRules.FindAvailableMoves(board, Dice(6), true, 20, out var chains));
        Assert.Equal("20>-1:6", FirstMoves(chains));
        Assert.False(LongBackgammonRules.FindAvailableMoves(board, Dice(6), true, 22, out _));

        // Colour 1 bears off from its own house with the exact die.
        Assert.True(LongBackgammonRules.FindAvailableMoves(board, Dice(2), false, 10, out chains));
        Assert.Equal("10>-1:2", FirstMoves(chains));
    }

    [Fact]
    public void TheLossFactorIsOneOnceAChipIsOffElseTwoAndInTheShortGameThreeFromTheWinnersHomeOrTheBar()
    {
        var longGame = new LongBackgammonGame { boardData = Board((0, 20, 15), (1, 10, 14), (1, -1, 1)) };
        Assert.Equal(1, GameUtil.GetPlayerLossFactor(longGame, false));
        Assert.Equal(2, GameUtil.GetPlayerLossFactor(longGame, true));

        var off = new ShortBackgammonGame { boardData = ShortBackgammonRulesTests.Board((0, 20, 14), (0, -1, 1), (1, 3, 15)) };
        Assert.Equal(1, GameUtil.GetPlayerLossFactor(off, true));
        var gammon = new ShortBackgammonGame { boardData = ShortBackgammonRulesTests.Board((0, 10, 15), (1, 3, 15)) };
        Assert.Equal(2, GameUtil.GetPlayerLossFactor(gammon, true));
        var inHome = new ShortBackgammonGame { boardData = ShortBackgammonRulesTests.Board((0, 10, 14), (0, 4, 1), (1, 3, 15)) };
        Assert.Equal(3, GameUtil.GetPlayerLossFactor(inHome, true));
        var onBar = new ShortBackgammonGame { boardData = ShortBackgammonRulesTests.Board((0, 10, 14), (0, -2, 1), (1, 3, 15)) };
        Assert.Equal(3, GameUtil.GetPlayerLossFactor(onBar, true));
    }
}
