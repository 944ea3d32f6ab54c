using System.Collections.Generic;
using System.Linq;
using ShortBackgammon;
using Xunit;

/// <summary>
/// The short backgammon rules that the board highlights and the bot's moves rest on, and the board
/// data they move chips on. Colour 0 moves from cell 0 to 23 and bears off from [18..23]; colour 1
/// moves from 23 to 0 and bears off from [5..0], as the game server stand-in sets the board.
/// </summary>
public class ShortBackgammonRulesTests
{
    /// <summary>
    /// A board with stacks of (colour, cell, count); cell -2 is the bar.
    /// </summary>
    public static ShortBackgammonBoardData Board(params (int color, int cell, int count)[] stacks)
    {
        return Fill(new ShortBackgammonBoardData
        {
            firstPlayerCellsIndicesOrder = Enumerable.Range(0, 24).ToArray(),
            secondPlayerCellsIndicesOrder = Enumerable.Range(0, 24).Reverse().ToArray(),
            firstPlayerHouseIndices = new[] { 18, 19, 20, 21, 22, 23 },
            secondPlayerHouseIndices = new[] { 5, 4, 3, 2, 1, 0 },
        }, stacks);
    }

    /// <summary>
    /// Gives a board its 24 cells and the chips of the stacks, colour 0's first.
    /// </summary>
    public static T Fill<T>(T board, (int color, int cell, int count)[] stacks) where T : BackgammonBoardData
    {
        board.chipsData = new List<ChipData>();
        board.cellsData = Enumerable.Range(0, 24).Select(i => new CellData(i, new List<int>())).ToList();
        foreach (var (color, cell, count) in stacks.OrderBy(s => s.color))
        {
            for (int i = 0; i < count; i++)
            {
                int chip = board.chipsData.Count;
                board.chipsData.Add(new ChipData { chipIndex = chip, chipColor = color, cellIndex = cell });
                if (cell >= 0)
                {
                    board.cellsData[cell].chips.Add(chip);
                }
            }
        }
        return board;
    }

    private static List<DiceNumber> Dice(params int[] values)
    {
        return values.Select(v => new DiceNumber(v)).ToList();
    }

    private static string Moves(IEnumerable<ChipMove> moves)
    {
        return string.Join(" ", moves.Select(m => m.startCell + ">" + m.endCell + ":" + m.diceNumber));
    }

    [Fact]
    public void BarEntryAvoidsBlockedPointsAndKeepsTheEntryThatLeavesAMoveWithBothSidesOnTheBar()
    {
        // Colour 0 enters on cell d-1; cell 2 is blocked.
        var blocked = Board((0, -2, 1), (0, 20, 14), (1, 2, 2), (1, 5, 13));
        Assert.Equal("-2>4:5", Moves(ShortBackgammonRules.GetDropChipFromBarMoves(blocked, Dice(3, 5), true)));

        // Colour 1 enters on 24-d. Entering on 22 leaves its 1 nothing (21 and 9 are blocked),
        // entering on 23 leaves the 2 for 10>8. Colour 0's chip on the bar is not the one tried.
        var both = Board((0, -2, 1), (0, 9, 2), (0, 21, 2), (0, 15, 10), (1, -2, 1), (1, 10, 14));
        Assert.Equal("-2>23:1", Moves(ShortBackgammonRules.GetDropChipFromBarMoves(both, Dice(1, 2), false)));
        Assert.True(ShortBackgammonRules.HasChipsOnBar(both, true));
    }

    [Fact]
    public void BearingOffNeedsAllChipsHomeAndAHigherDieOnlyFromTheFarthestPoint()
    {
        var home = Board((0, 21, 1), (0, 22, 14), (1, 0, 15));
        Assert.True(ShortBackgammonRules.StartFindAvailableMoves(home, Dice(5), true, 21, out var chains));
        Assert.Equal("21>-1:5", Moves(chains.Select(c => c[0])));
        Assert.False(ShortBackgammonRules.StartFindAvailableMoves(home, Dice(5), true, 22, out _));
        Assert.True(ShortBackgammonRules.StartFindAvailableMoves(home, Dice(2), true, 22, out chains));
        Assert.Equal("22>-1:2", Moves(chains.Select(c => c[0])));

        var notHome = Board((0, 10, 1), (0, 21, 1), (0, 22, 13), (1, 0, 15));
        Assert.False(ShortBackgammonRules.StartFindAvailableMoves(notHome, Dice(5), true, 21, out _));
    }

    [Fact]
    public void WhenBothDiceCanBePlayedAMoveThatLosesTheOtherDieIsNotOffered()
    {
        // From 10 the 3 leads to 13, after which the 2 has nowhere to go (15 and 22 are blocked);
        // the 2 first leaves 20>23 for the 3.
        var board = Board((0, 10, 1), (0, 20, 1), (0, 23, 13), (1, 15, 2), (1, 22, 2), (1, 5, 11));
        Assert.True(ShortBackgammonRules.CanRealizeAllDiceFromOneCell(board, Dice(2, 3), true));
        Assert.True(ShortBackgammonRules.StartFindAvailableMoves(board, Dice(2, 3), true, 10, out var chains, true));
        Assert.Equal("10>12:2", Moves(chains.Select(c => c[0])));
    }

    [Fact]
    public void ACopyIsMovedAloneAndAMoveOntoABlotSendsItToTheBar()
    {
        var board = Board((0, 0, 2), (1, 3, 1), (1, 5, 1));
        var copy = board.Copy();
        copy.MoveChipToCell(1, 3);
        Assert.Equal(-2, copy.chipsData[2].cellIndex);
        Assert.Equal(new List<int> { 1 }, copy.cellsData[3].chips);
        Assert.Equal(new List<int> { 0, 1 }, board.cellsData[0].chips);
        Assert.Equal(3, board.chipsData[2].cellIndex);

        // Onto its own chip, nothing is hit; -1 bears the chip off.
        copy.MoveChipToCell(0, 3);
        Assert.Equal(new List<int> { 1, 0 }, copy.cellsData[3].chips);
        copy.MoveChipToCell(3, -1);
        Assert.Empty(copy.cellsData[5].chips);
        Assert.Equal(-1, copy.chipsData[3].cellIndex);
    }
}
