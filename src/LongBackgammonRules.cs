/*
 * Generates legal checker moves for long backgammon. The public FindAvailableMoves checks the head
 * rule and asks the private recursive FindAvailableMoves for a flat depth-first list of moves from
 * one cell. It splits that list into chains with GetMovesChains, prunes chains that would leave
 * the player stuck, and stores the result in the cell's availableMoves. Look-ahead runs on board
 * and dice copies through AvailableMovesInBoardDataAfterMove, which calls the public method again
 * with one die fewer. Bearing off comes from ChipFromCellBeDiscarded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class LongBackgammonRules : MonoBehaviour
{
    /// <summary>
    /// Returns true when the top checker of the selected cell has at least one move chain, each
    /// chain being consecutive moves of that checker starting at the selected cell. Except for the
    /// early -1 return, the cell's availableMoves is overwritten every time. The
    /// canRealizeAllDiceFromOneCell flag turns on the stricter pruning below.
    /// </summary>
    public static bool FindAvailableMoves(LongBackgammonBoardData boardData, List<DiceNumber> diceNumbers,
        bool firstPlayer, int selectedCellGlobalIndex, out List<List<ChipMove>> movesChains, bool canRealizeAllDiceFromOneCell = false)
    {
        movesChains = new List<List<ChipMove>>();

        List<ChipMove> moves = new List<ChipMove>();

        if (selectedCellGlobalIndex == -1)
            return false;

        CellData cellData = boardData.cellsData[selectedCellGlobalIndex];

        // The top checker's own data supplies the color and originChip used by the whole search
        // below.
        int chipIndex = boardData.chipsData[cellData.LastChipIndex].chipIndex;
 
        //cannot get chips again, if head moves with dices
        int headIndex = firstPlayer
            ? boardData.firstPlayerHeadIndex
            : boardData.secondPlayerHeadIndex;
        
        // Head rule: with twoChipsCanBeMovingFromHead a checker may still leave after one removal
        // but none after two; otherwise none after the first. The cell's old chains are cleared so
        // no moves stay offered.
        if (selectedCellGlobalIndex == headIndex)
        {
            int chipsRemoved = firstPlayer
                ? boardData.firstPlayerChipsRemovedFromTheHead
                : boardData.secondPlayerChipsRemovedFromTheHead;
            
            if ((boardData.twoChipsCanBeMovingFromHead && chipsRemoved > 1) ||
                (!boardData.twoChipsCanBeMovingFromHead && chipsRemoved > 0))
            {
                boardData.cellsData[selectedCellGlobalIndex].availableMoves.Clear();
                return false;
            }
        }

        // Computed once on the board passed in and handed down unchanged, so the moved copies in
        // the recursion reuse this value.
        bool allChipsInHouse = boardData.AllChipsInHouse(firstPlayer);
        bool success = FindAvailableMoves(boardData, diceNumbers, firstPlayer,
            selectedCellGlobalIndex,
            boardData.chipsData[chipIndex].chipColor,
            allChipsInHouse, boardData.chipsData[chipIndex], out List<ChipMove> tempMoves, canRealizeAllDiceFromOneCell);

        moves.AddRange(tempMoves);
        
        movesChains = GetMovesChains(moves, selectedCellGlobalIndex);
        
        List<List<ChipMove>> chainsForRemove = new List<List<ChipMove>>();
        
        if (success)
        {
            // In this mode each chain whose first move is not a bear-off (endCell -1) is played on
            // a board and dice copy. It is dropped if afterwards no checker of the player can use
            // the remaining dice.
            if (canRealizeAllDiceFromOneCell)
            {
                foreach (var movesChain in movesChains)
                {
                    if (movesChain[0].endCell != -1)
                    {
                        var tempBoardData = boardData.Copy();
                        
                        List<DiceNumber> tempDices = new List<DiceNumber>(diceNumbers);

                        if (!AvailableMovesInBoardDataAfterMove(tempBoardData, tempDices,
                            movesChain[0], firstPlayer))
                        {
                            chainsForRemove.Add(movesChain);
                        }
                    }
                }
            }
            else if (diceNumbers.Count == 2 && diceNumbers[0].Value != diceNumbers[1].Value)
            {
                // With two different dice and exactly two single-move chains, the chain using the
                // smaller die is played on a copy. It is removed if the larger die then has no
                // move anywhere; with dice 2 and 5, the 2-move chain is the one tested.
                if (movesChains.Count == 2 && movesChains[0].Count == 1 && movesChains[1].Count == 1)
                {
                    int firstDice = movesChains[0][0].diceNumber;
                    int secondDice = movesChains[1][0].diceNumber;

                    List<ChipMove> badMovesChain = firstDice < secondDice ? movesChains[0] : movesChains[1];

                    var tempBoardData = boardData.Copy();
                        
                    List<DiceNumber> tempDices = new List<DiceNumber>(diceNumbers);

                    if (!AvailableMovesInBoardDataAfterMove(tempBoardData, tempDices,
                        badMovesChain[0], firstPlayer))
                    {
                            chainsForRemove.Add(badMovesChain);
                    }
                }
            }
        }
        
        if (chainsForRemove.Count > 0)
        {
            // Removal happens after the loops so movesChains is not changed while being
            // enumerated. If every chain was pruned, the method reports failure even though moves
            // were generated.
            foreach (var chain in chainsForRemove)
            {
                movesChains.Remove(chain);
            }

            if (movesChains.Count == 0)
                success = false;
        }
        
        boardData.cellsData[selectedCellGlobalIndex].availableMoves = movesChains;

        return success;
    }

    /// <summary>
    /// Plays chipMove on the board and dice it is given, changing both, so callers pass copies. It
    /// then reports whether any checker of the player can still move with the dice left. A move
    /// leaving the head adds to the head counter, so the head rule applies to the follow-up search.
    /// </summary>
    private static bool AvailableMovesInBoardDataAfterMove(LongBackgammonBoardData boardData, List<DiceNumber> dices,
        ChipMove chipMove, bool firstPlayer)
    {
        // Removes the first die whose value matches the move, so each nested search runs with one
        // die fewer and the recursion ends when dice run out.
        DiceNumber currentNumber = dices.Find(number => number.Value == chipMove.diceNumber);
        dices.Remove(currentNumber);
        
        int chipIndex = boardData.cellsData[chipMove.startCell].LastChipIndex;
        
        if (chipIndex == -1)
        {
            return false;
        }
        
        boardData.MoveChipToCell(chipIndex, chipMove.endCell);
        
        int headIndex = firstPlayer
            ? boardData.firstPlayerHeadIndex
            : boardData.secondPlayerHeadIndex;

        if (headIndex == chipMove.startCell)
        {
            if(firstPlayer)
                boardData.firstPlayerChipsRemovedFromTheHead++;
            else
                boardData.secondPlayerChipsRemovedFromTheHead++;
        }
        
        bool isMoves = false;
        var movedIndicesOrder =
            firstPlayer
                ? boardData.firstPlayerCellsIndicesOrder
                : boardData.secondPlayerCellsIndicesOrder;
        List<List<ChipMove>> movesChains;
        
        // Throughout this class the first player is White and the second Yellow. Cells are scanned
        // in the player's movement order, and the first cell offering any move ends the scan.
        ChipColor playerColor = firstPlayer ? ChipColor.White : ChipColor.Yellow;
        foreach (var cellIndex in movedIndicesOrder)
        {
            var cell = boardData.cellsData[cellIndex];
                    
            if (cell.IsEmpty) continue;
            if (boardData.chipsData[cell.LastChipIndex].chipColor != (int)playerColor) continue;
            
            var index = boardData.cellsData.IndexOf(cell);
            
            if (FindAvailableMoves(boardData, dices, firstPlayer, index,out movesChains))
            {
                isMoves = true;
                
                break;
            }
        }

        return isMoves;
    }
    
    
    /// <summary>
    /// For each die, finds the cell that many steps further along the player's movement order and
    /// accepts it if the target holds no opposing checkers. It appends the move, then appends every
    /// continuation found with the remaining dice on a copy where the checker has moved. The flat
    /// list therefore reads move, its continuations, next move; GetMovesChains depends on that
    /// order. Equal dice values each open their own branch, so the same move may be listed more
    /// than once.
    /// </summary>
    private static bool FindAvailableMoves(LongBackgammonBoardData boardData, List<DiceNumber> diceNumbers,
        bool firstPlayer, int selectedCellGlobalIndex, int chipColor, bool allChipsInHouse, ChipData originChip, out List<ChipMove> moves, bool canRealizeAllDice)
    {
        moves = new List<ChipMove>();

        var movedIndicesOrder =
            firstPlayer
                ? boardData.firstPlayerCellsIndicesOrder
                : boardData.secondPlayerCellsIndicesOrder;

        bool success = false;

        foreach (var diceNumber in diceNumbers)
        {
            // Re-read every loop pass; each step of the recursion gets a copy with the checker
            // moved.
            CellData currentCell = boardData.cellsData[selectedCellGlobalIndex];
            // Example: a checker at position 3 with dice 2 and 5 targets positions 5 and 8. A
            // target at or past the order's length is off the track and is left to the bear-off
            // check below.
            int tempIndex = System.Array.IndexOf(movedIndicesOrder, currentCell.index) + diceNumber.Value;
            
            if (tempIndex < movedIndicesOrder.Length)
            {
                int globalTargetCellIndex = movedIndicesOrder[tempIndex];

                if (CellAvailableForChip(boardData, globalTargetCellIndex, chipColor))
                {
                    var chipMove =new ChipMove(selectedCellGlobalIndex, globalTargetCellIndex, diceNumber.Value);

                    // A move that completes a six-cell barrier is kept only when more than one die
                    // is in play and some move with the remaining dice still exists after playing
                    // it on a copy. With a single die it is always skipped.
                    if (originChip != null &&
                        BarrierAfterMoveToCell(boardData, firstPlayer, selectedCellGlobalIndex, globalTargetCellIndex,
                            originChip))
                    {
                        bool allowMove = false;

                        if (diceNumbers.Count > 1)
                        {
                            var tempBoardData = boardData.Copy();
                    
                            List<DiceNumber> tempDices = new List<DiceNumber>(diceNumbers);

                            if (AvailableMovesInBoardDataAfterMove(tempBoardData, tempDices,
                                chipMove, firstPlayer))
                            {
                                allowMove = true;
                            }
                        }

                        if(!allowMove)
                            continue;
                    }

                    success = true;
                    
                    moves.Add(chipMove);

                    List<DiceNumber> tempDiceNumbers = new List<DiceNumber>(diceNumbers);
                    tempDiceNumbers.Remove(diceNumber);
                    // The next step starts from a copy with the checker on its new cell.
                    var movedBoardData = boardData.Copy();
                    movedBoardData.MoveChipToCell(originChip.chipIndex, globalTargetCellIndex);
                    
                    // Continuations follow their parent move in the list. With dice 2 and 5 from
                    // position 3, the order is 3 to 5, 5 to 10, 3 to 8, 8 to 10.
                    if (FindAvailableMoves(movedBoardData, tempDiceNumbers, firstPlayer, globalTargetCellIndex, chipColor, allChipsInHouse, originChip, out List<ChipMove> tempMoves, canRealizeAllDice))
                    {
                        moves.AddRange(tempMoves);
                    }
                }
            }
        }

        // Bear-off moves are added only when all checkers were in the house at the top-level call,
        // and they come after all board moves for this cell.
        if (allChipsInHouse && ChipFromCellBeDiscarded(boardData, selectedCellGlobalIndex, diceNumbers, firstPlayer, out var movesForDiscard, canRealizeAllDice))
        {
            success = true;
            moves.AddRange(movesForDiscard);
        }
        
        return success;
    }

    /// <summary>
    /// True when every checker in the cell has the given color, which includes an empty cell; one
    /// opposing checker blocks the cell.
    /// </summary>
    private static bool CellAvailableForChip(LongBackgammonBoardData boardData, int cellIndex, int color)
    {
        var chips = boardData.cellsData[cellIndex].chips;
        bool available = true;
        
        foreach (var chipIndex in chips)
        {
            if (boardData.chipsData[chipIndex].chipColor != color)
            {
                available = false;
                break;
            }
        }

        return available;
    }

    /// <summary>
    /// On a copy with originChip moved, walks the opponent's movement order counting consecutive
    /// cells topped by originChip's color. At six in a row it scans from the sixth cell to the end
    /// of that order. If an opposing-topped cell appears there, the count restarts at 0 and the
    /// walk continues; otherwise it returns true. Example: own checkers on opponent positions 10 to
    /// 15, with no opponent checker on 15 or later, gives true.
    /// </summary>
    private static bool BarrierAfterMoveToCell(LongBackgammonBoardData boardData, bool firstPlayer,
        int movedFromCellIndex, int movedToCellIndex, ChipData originChip)
    {
        LongBackgammonBoardData tempBoardData = boardData.Copy();
        tempBoardData.MoveChipToCell(originChip.chipIndex, movedToCellIndex);
        
        var oppositeMovedOrder = firstPlayer
            ? boardData.secondPlayerCellsIndicesOrder
            : boardData.firstPlayerCellsIndicesOrder;

        int barrierIndex = 0;
        int barrier = 0;
        int barrierMax = 0;
        for (int i = 0; i < oppositeMovedOrder.Length; i++)
        {
            var cell = tempBoardData.cellsData[oppositeMovedOrder[i]];

            if (!cell.IsEmpty && tempBoardData.chipsData[cell.LastChipIndex].chipColor == originChip.chipColor)
            {
                barrierIndex = i;
                
                barrier++;
                if (barrierMax < barrier)
                    barrierMax = barrier;
                
                
                if (barrier == 6)
                {
                    ChipColor opposite = originChip.chipColor == (int) ChipColor.White
                        ? ChipColor.Yellow
                        : ChipColor.White;
                    
                    for (int j = barrierIndex; j < oppositeMovedOrder.Length; j++)
                    {
                        var innerIndexCell = tempBoardData.cellsData[oppositeMovedOrder[j]];

                        if (!innerIndexCell.IsEmpty &&
                            tempBoardData.chipsData[innerIndexCell.LastChipIndex].chipColor == (int) opposite)
                        {
                            barrier = 0;
                            break;
                        }
                    }

                    if (barrier == 6)
                        return true;
                }
            }
            else
            {
                barrier = 0;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries three rules in turn for bearing off a cell's top checker: a die exactly equal to
    /// delta, then a run of dice in list order summing to delta, then a die larger than delta.
    /// delta is the order's length minus the cell's position, so length 24 and position 20 give 4.
    /// Found moves go into movesForDiscard, and the last move of each set has endCell -1.
    /// </summary>
    public static bool ChipFromCellBeDiscarded(LongBackgammonBoardData boardData,
        int globalCellIndex, List<DiceNumber> diceNumbers, bool firstPlayerIsMoving, out List<ChipMove> movesForDiscard, bool canRealizeAllDice)
    {
        movesForDiscard = new List<ChipMove>();
        
        CellData cell = boardData.cellsData[globalCellIndex];
        if (cell.IsEmpty)
            return false;

        List<DiceNumber> availableNumbersForDiscard = new List<DiceNumber>();
        
        var movedIndicesOrder = firstPlayerIsMoving
            ? boardData.firstPlayerCellsIndicesOrder
            : boardData.secondPlayerCellsIndicesOrder;

        ChipColor targetChipColor = firstPlayerIsMoving ? ChipColor.White : ChipColor.Yellow;
        
        int localCellIndex = System.Array.IndexOf(movedIndicesOrder, cell.index);

        int delta = movedIndicesOrder.Length - localCellIndex;

        int sumDice = 0;
        List<DiceNumber> roundDicesForDiscard = new List<DiceNumber>();
        DiceNumber maxUnusedNumber = null;
        foreach (var diceNumber in diceNumbers)
        {
            if (diceNumber.Value == delta)
            {
                var discardMove = new ChipMove(globalCellIndex, -1, diceNumber.Value);
                
                bool allow = true;
                // With canRealizeAllDice, the exact bear-off is kept only if the player can still
                // move with the other dice afterwards. If not, the loop continues with the other
                // rules.
                if (canRealizeAllDice)
                {
                    var tempBoardData = boardData.Copy();
                    
                    List<DiceNumber> tempDices = new List<DiceNumber>(diceNumbers);

                    if (!AvailableMovesInBoardDataAfterMove(tempBoardData, tempDices,
                        discardMove, firstPlayerIsMoving))
                    {
                        allow = false;
                    }
                }

                if (allow)
                {
                    movesForDiscard.Add(discardMove);

                    return true;
                }
            }

            // Ends up as the last die in list order that is larger than delta, which is not
            // necessarily the largest.
            if (diceNumber.Value > delta)
                maxUnusedNumber = diceNumber;
            
            sumDice += diceNumber.Value;
            roundDicesForDiscard.Add(diceNumber);
            
            // A running sum equal to delta, built from more than one die, bears off through
            // intermediate cells. With delta 4 and dice 1 and 3, the checker goes from 20 to 21
            // with the 1, then off with the 3. Both dice orders are checked for opposing checkers
            // on landing cells; if both are blocked, the loop stops and only the larger-die rule
            // remains.
            if (sumDice == delta)
            {
                if (sumDice != diceNumber.Value)
                {
                    availableNumbersForDiscard.AddRange(roundDicesForDiscard);

                    bool check = CheckForOpponentChipsOnDiscardPath(boardData, movedIndicesOrder, localCellIndex,
                        availableNumbersForDiscard, (int) targetChipColor);

                    if (!check)
                    {
                        availableNumbersForDiscard.Reverse();
                        
                        check = CheckForOpponentChipsOnDiscardPath(boardData, movedIndicesOrder, localCellIndex,
                            availableNumbersForDiscard, (int) targetChipColor);
                    }

                    if (!check)
                        break;

                    int tempIndex = localCellIndex;

                    foreach (var number in availableNumbersForDiscard)
                    {
                        int targetIndex = tempIndex + number.Value;

                        // A step reaching the order's length ends the set with a bear-off (-1) and
                        // uses no further dice.
                        if (targetIndex >= movedIndicesOrder.Length)
                            targetIndex = -1;
                        
                        int startCell = movedIndicesOrder[tempIndex];

                        int endCell = targetIndex != -1
                            ? movedIndicesOrder[targetIndex]
                            : -1;

                        ChipMove chipMove = new ChipMove(startCell, endCell, number.Value);
                        movesForDiscard.Add(chipMove);

                        if (targetIndex == -1)
                            break;
                        
                        tempIndex = targetIndex;
                    }
                    
                    return true;
                }
            }
        }

        // A die larger than delta bears off only when no house cell earlier in the house order
        // holds a checker of the mover's color as its first chip (chips[0]).
        if (maxUnusedNumber != null)
        {
            bool success = false;
            int[] targetHouseOrder =
                firstPlayerIsMoving ? boardData.firstPlayerHouseIndices : boardData.secondPlayerHouseIndices;

            int cellLocalIndex = System.Array.IndexOf(targetHouseOrder, cell.index);

            for (int i = 0; i < cellLocalIndex; i++)
            {
                int checkIndex = targetHouseOrder[i];

                List<int> chips = boardData.cellsData[checkIndex].chips;

                if (chips.Count > 0 && boardData.chipsData[chips[0]].chipColor == (int) targetChipColor)
                {
                    success = true;
                    break;
                }
            }

            if (!success)
            {
                var discardMove = new ChipMove(globalCellIndex, -1, maxUnusedNumber.Value);
                movesForDiscard.Add(discardMove);
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the dice one by one from localCellIndex and returns false if any landing cell has an
    /// opposing top checker. Landings at or past the order's end are not checked, and the final
    /// landing of a bear-off is one of those.
    /// </summary>
    private static bool CheckForOpponentChipsOnDiscardPath(LongBackgammonBoardData boardData, int[] movinPlayerCellsOrder,
        int localCellIndex, List<DiceNumber> diceNumbersForDiscard, int chipColor)
    {
        bool check = true;
        int tempIndex = localCellIndex;
        
        foreach (var diceNumber in diceNumbersForDiscard)
        {
            tempIndex += diceNumber.Value;

            if (tempIndex < movinPlayerCellsOrder.Length)
            {
                CellData innerCell = boardData.cellsData[movinPlayerCellsOrder[tempIndex]];

                if (!innerCell.IsEmpty && boardData.chipsData[innerCell.LastChipIndex].chipColor != chipColor)
                {
                    check = false;
                }
            }
        }

        return check;
    }
    
    /// <summary>
    /// Works only for two different dice; doubles or any other dice count give false. It returns
    /// true if one checker has a two-move chain, or if the first moves of all chains together use
    /// both values, such as a 3 from one cell and a 5 from another. The public FindAvailableMoves
    /// it calls also sets availableMoves on every scanned cell of this board.
    /// </summary>
    public static bool CanRealizeAllDice(LongBackgammonBoardData boardData, List<DiceNumber> diceNumbers, bool firstPlayer)
    {
        if (diceNumbers.Count == 2 && diceNumbers[0].Value != diceNumbers[1].Value)
        {
            Dictionary<int, List<List<ChipMove>>> movesDictionary = new Dictionary<int, List<List<ChipMove>>>();

            int color = firstPlayer ? (int) ChipColor.White : (int) ChipColor.Yellow;
            
            for (int i = 0; i < boardData.cellsData.Count; i++)
            {
                var cell = boardData.cellsData[i];
                
                if(cell.IsEmpty || boardData.chipsData[cell.LastChipIndex].chipColor != color)
                    continue;

                if (FindAvailableMoves(boardData, diceNumbers, firstPlayer, i, out var moves,false))
                {
                    movesDictionary.Add(i, moves);
                }
            }

            List<int> weight = new List<int>();
            
            foreach (var keyValueMoves in movesDictionary)
            {
                var cellIndex = keyValueMoves.Key;

                foreach (var movesChain in keyValueMoves.Value)
                {
                    if (movesChain.Count == 2)
                    {
                        return true;
                    }
                    else
                    {
                        if(!weight.Contains(movesChain[0].diceNumber))
                            weight.Add(movesChain[0].diceNumber);
                    }
                }
            }

            if (weight.Count == 2)
                return true;
        }

        return false;
    }

    /// <summary>
    /// A move extends the current chain when it starts where that chain's last move ended, and
    /// opens a new chain when it starts at the selected cell. Otherwise tracking stops, and moves
    /// are skipped until one starts at the selected cell again. The list 3 to 5, 5 to 10, 3 to 8, 8
    /// to 10 becomes two chains of two moves each.
    /// </summary>
    private static List<List<ChipMove>> GetMovesChains(List<ChipMove> moves, int selectedCellGlobalIndex)
    {
        List<List<ChipMove>> movesChains = new List<List<ChipMove>>();

        if (moves.Count == 0) 
            return movesChains;

        movesChains.Add(new List<ChipMove>(){moves[0]});

        int tempIndex = 0;
        
        for (int i = 1; i < moves.Count; i++)
        {
            var move = moves[i];

            if (tempIndex != -1)
            {
                var movesChain = movesChains[tempIndex];
                
                if (move.startCell == movesChain[movesChain.Count - 1].endCell)
                {
                    movesChain.Add(move);
                }
                else if(move.startCell == selectedCellGlobalIndex)
                {
                    // tempIndex stays equal to the last chain's index because chains are only ever
                    // appended.
                    tempIndex++;
                    movesChains.Add(new List<ChipMove>() {move});
                }
                else
                {
                    tempIndex = -1;
                }
            }
            else if (move.startCell == selectedCellGlobalIndex)
            {
                tempIndex = movesChains.Count;
                movesChains.Add(new List<ChipMove>(){move});
            }
        }
        
        return movesChains;
    }
}
