/*
 * Computes legal moves for one side of a short-backgammon game: colour 0 is the first player and 1
 * the second, cell -2 is the bar and end cell -1 is a bear-off. StartFindAvailableMoves drives the
 * search. FindAvailableMoves walks the player's cell order recursively, one die at a time, and
 * adds bear-off moves from ChipFromCellBeDiscarded once all chips are home. GetMovesChains then
 * splits that flat list into chains that start at the chosen cell. Chains are pruned by playing a
 * move on a copied board in AvailableMovesInBoardDataAfterMove, which calls back into
 * StartFindAvailableMoves and GetDropChipFromBarMoves with the remaining dice. Each search stores
 * its chains on the chosen cell's availableMoves, so it writes into the board data it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ShortBackgammon
{
    /// <summary>
    /// Holds only static rule methods; none of them reads or writes state of the component itself.
    /// </summary>
    public class ShortBackgammonRules : MonoBehaviour
    {
        /// <summary>
        /// Returns true when any chip of the player's colour sits at cell index -2, the bar; a
        /// linear scan over all chips.
        /// </summary>
        public static bool HasChipsOnBar(ShortBackgammonBoardData boardData, bool firstPlayer)
        {
            var chipColor = firstPlayer ? 0 : 1;
    
            foreach (var chipData in boardData.chipsData)
            {
                if (chipData.chipColor == chipColor && chipData.cellIndex == -2)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Entry moves for chips on the bar. Each die value v targets the v-th cell from the end of
        /// the opponent's house list, so dice 2 and 5 target entries 1 and 4 of the reversed array.
        /// A target is kept when CellAvailableForChip allows it. With two different dice and more
        /// than one entry, the moves after which something is still playable are preferred; if none
        /// qualifies, all entries stay.
        /// </summary>
        public static List<ChipMove> GetDropChipFromBarMoves(ShortBackgammonBoardData boardData, List<DiceNumber> diceNumbers, bool firstPlayer)
        {
            // The first player enters into the second player's house, and the other way round.
            var houseCells = firstPlayer ? boardData.secondPlayerHouseIndices : boardData.firstPlayerHouseIndices;
            var chipColor = firstPlayer ? 0 : 1;
            // Reversed so that die 1 maps to the last listed house cell.
            houseCells = houseCells.Reverse().ToArray();

            var moves = new List<ChipMove>();
            var cellIndex = 0;

            foreach (var wrap in diceNumbers)
            {
                // value - 1 must fall inside the house array, otherwise this indexing throws.
                cellIndex = houseCells[wrap.Value - 1];
                if (CellAvailableForChip(boardData, cellIndex, chipColor))
                {
                    moves.Add(new ChipMove(-2, cellIndex, wrap.Value));
                }
            }
            
            // Doubles and single dice skip the filter. This also bounds the recursion through
            // AvailableMovesInBoardDataAfterMove: that call removes one die, leaving a single die,
            // which cannot reach this branch again.
            if (moves.Count > 1 && diceNumbers.Count > 1 && diceNumbers[0].Value != diceNumbers[1].Value)
            {
                var movesWithGoodPriority = new List<ChipMove>();
                foreach (var move in moves)
                {
                    // Board and dice are copied because the simulation moves a chip and removes
                    // the used die.
                    var board = boardData.Copy();
                    var dices = new List<DiceNumber>(diceNumbers);
                    if (AvailableMovesInBoardDataAfterMove(board, dices, move, firstPlayer))
                    {
                        movesWithGoodPriority.Add(move);
                    }
                }

                if (movesWithGoodPriority.Count > 0)
                {
                    moves = movesWithGoodPriority;
                }
            }
            
            return moves;
        }

        /// <summary>
        /// Only applies to two different dice. Runs StartFindAvailableMoves on every cell whose top
        /// chip is the player's, which also overwrites each such cell's availableMoves. Returns
        /// true if some chain uses both dice, or if the first moves across all chains cover both
        /// die values, for example a 3 from one cell and a 5 from another. Doubles, any other dice
        /// count, or a position where only one value is playable give false.
        /// </summary>
        public static bool CanRealizeAllDiceFromOneCell(ShortBackgammonBoardData boardData, 
            List<DiceNumber> diceNumbers, bool firstPlayer)
        {
            if (diceNumbers.Count == 2 && diceNumbers[0].Value != diceNumbers[1].Value)
            {
                // Keyed by cell index; only cells whose search succeeded are stored.
                var chipsMovesData = new Dictionary<int, List<List<ChipMove>>>();
                var chipColor = firstPlayer ? 0 : 1;
                for (int i = 0; i < boardData.cellsData.Count; i++)
                {
                    var cellData = boardData.cellsData[i];
                    if(!cellData.IsEmpty && boardData.chipsData[cellData.LastChipIndex].chipColor == chipColor)
                    {
                        List<List<ChipMove>> list;
                        if (StartFindAvailableMoves(boardData, diceNumbers, firstPlayer, i, out list))
                        {
                            chipsMovesData.Add(i, list);
                        }
                    }
                }
                var diceCountInMoveChains = new List<int>();
                foreach (KeyValuePair<int, List<List<ChipMove>>> keyValuePair in chipsMovesData)
                {
                    var chipMoves = keyValuePair.Value;
                    foreach (var moveChain in chipMoves)
                    {
                        if (moveChain.Count == 2)
                        {
                            return true;
                        }

                        // Stores die values, not counts, so the list holds at most the two
                        // distinct values.
                        if (!diceCountInMoveChains.Contains(moveChain[0].diceNumber))
                        {
                            diceCountInMoveChains.Add(moveChain[0].diceNumber);
                        }
                    }
                }

                if (diceCountInMoveChains.Count == 2)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Searches moves for the chip on top of the selected cell. Index -1 returns false with no
        /// chains and writes nothing. Otherwise it collects the flat move list, groups it into
        /// chains, prunes chains that would leave the player stuck, and cuts chains at a hit. It
        /// stores the result on the cell and returns whether any move was found; ok becomes false
        /// when pruning removes every chain.
        /// </summary>
        public static bool StartFindAvailableMoves(ShortBackgammonBoardData boardData, List<DiceNumber> diceNumbers, bool firstPlayer, int selectedCellGlobalIndex, out List<List<ChipMove>> movesChains, bool canRealizeAllDiceFromOneCell = false)
        {
            movesChains = new List<List<ChipMove>>();
            var moves = new List<ChipMove>();
            if (selectedCellGlobalIndex == -1)
            {
                return false;
            }

            var selectedCellData = boardData.cellsData[selectedCellGlobalIndex];
            var chipData = boardData.chipsData[selectedCellData.LastChipIndex];
            var chipIndex = boardData.chipsData.IndexOf(chipData);
            // Computed once here and passed down unchanged through the whole recursive search.
            var allChipsInHouse = boardData.AllChipsInHouse(firstPlayer);
            List<ChipMove> resultMoves;
            var ok = FindAvailableMoves(boardData, diceNumbers, firstPlayer, selectedCellGlobalIndex, boardData.chipsData[chipIndex].chipColor, allChipsInHouse, boardData.chipsData[chipIndex], out resultMoves, canRealizeAllDiceFromOneCell);
            moves.AddRange(resultMoves);
            movesChains = GetMovesChains(moves, selectedCellGlobalIndex);

            var badMovesChains = new List<List<ChipMove>>();
            if (ok)
            {
                // With this flag, every chain whose first move does not bear off is tested. Its
                // first move is played on a copy, and the chain is dropped if no move remains
                // afterwards. Chains that start with a bear-off are not tested here.
                if (canRealizeAllDiceFromOneCell)
                {
                    foreach (var movesChain in movesChains)
                    {
                        if (movesChain[0].endCell != -1)
                        {
                            var board = boardData.Copy();
                            var dices = new List<DiceNumber>(diceNumbers);
                            var movesLeft = AvailableMovesInBoardDataAfterMove(board, dices, movesChain[0], firstPlayer);
                            if (!movesLeft)
                            {
                                badMovesChains.Add(movesChain);
                            }
                        }
                    }
                }
                else if (diceNumbers.Count == 2 && diceNumbers[0].Value != diceNumbers[1].Value
                                                         && movesChains.Count == 2 && movesChains[0].Count == 1 
                                                         && movesChains[1].Count == 1)
                {
                    // Applies with two different dice and exactly two single-move chains. The
                    // chain using the smaller die, for example the 2 of a 2-5 roll, is played on a
                    // copy; if nothing is playable after it, only the larger-die chain survives.
                    var firstMoveDiceValue = movesChains[0][0].diceNumber;
                    var secondMoveDiceValue = movesChains[1][0].diceNumber;
                    var badMovesChain = firstMoveDiceValue < secondMoveDiceValue ? movesChains[0] : movesChains[1];

                    var board = boardData.Copy();
                    var dices = new List<DiceNumber>(diceNumbers);
                    if (!AvailableMovesInBoardDataAfterMove(board, dices, badMovesChain[0], firstPlayer))
                    {
                        badMovesChains.Add(badMovesChain);
                    }
                }
            }

            if (badMovesChains.Count > 0)
            {
                foreach (var badChain in badMovesChains)
                {
                    // List equality is by reference here, so exactly the marked chain objects are
                    // removed.
                    movesChains.Remove(badChain);
                }

                // If every chain was pruned, no acceptable move is left from this cell, so false
                // is returned even though moves were found.
                if (movesChains.Count == 0)
                {
                    ok = false;
                }
            }

            ChipMove move = null;
            CellData endCell = null;
            var playerColor = firstPlayer ? 0 : 1;
            // A chain is cut right after its first move onto a cell that holds exactly one chip of
            // another colour, so no continuation past a hit is offered. Bear-offs (-1) and bar
            // entries (-2) are skipped, and the check reads the board as it stands before any of
            // the chain is played. For example, chain 5→8→12 with a single opposing chip on 8
            // becomes 5→8.
            for (var j = 0; j < movesChains.Count; j++)
            {
                var chain = movesChains[j];
                if (chain.Count <= 1)
                {
                    continue;
                }
                for (var i = 0; i < chain.Count; i++)
                {
                    move = chain[i];
                    if (move.endCell == -1)
                    {
                        continue;
                    }
                    if (move.endCell == -2)
                    {
                        continue;
                    }
                    endCell = boardData.cellsData[move.endCell];
                    if (endCell.chips.Count != 1 || boardData.chipsData[endCell.LastChipIndex].chipColor == playerColor)
                    {
                        continue;
                    }

                    if (chain.Count > i + 1)
                    {
                        chain.RemoveRange(i + 1, chain.Count - (i+1));
                    }

                    break;
                }
            }

            // Written even when ok is false, so a cell with no playable move gets an empty or
            // pruned list.
            boardData.cellsData[selectedCellGlobalIndex].availableMoves = movesChains;

            return ok;
        }
        
        /// <summary>
        /// Plays chipMove on the given board, removes its die from dices, and reports whether the
        /// same player still has any move with the dice left. Both arguments are changed, so
        /// callers pass a Copy of the board and a new list. Returns false for a move from an empty
        /// cell, from the bar with no own chip there, or from any other negative start. It also
        /// returns false when no dice remain, because no search can find a move then.
        /// </summary>
        private static bool AvailableMovesInBoardDataAfterMove(ShortBackgammonBoardData boardData, List<DiceNumber> dices, 
            ChipMove chipMove, bool firstPlayer)
        {
            // Find returns the first die with that value, and only that entry is removed, so with
            // doubles the other entries stay.
            var usedDice = dices.Find(number => number.Value == chipMove.diceNumber);
            dices.Remove(usedDice);

            ChipData chipData = null;
            if (chipMove.startCell >= 0)
            {
                var cellData = boardData.cellsData[chipMove.startCell];
                if (cellData.IsEmpty)
                {
                    return false;
                }
                // endCell may be -1 for a bear-off; that case is passed to MoveChipToCell as it
                // is.
                boardData.MoveChipToCell(cellData.LastChipIndex, chipMove.endCell);
            }
            else if (chipMove.startCell == -2)
            {
                foreach (var chipDataInList in boardData.chipsData)
                {
                    if (chipDataInList.cellIndex == -2 && chipDataInList.chipColor == (firstPlayer ? 0 : 1))
                    {
                        chipData = chipDataInList;
                        break;
                    }
                }
                
                if (chipData == null)
                {
                    return false;
                }
                
                boardData.MoveChipToCell(chipData.chipIndex, chipMove.endCell);
            }
            else
            {
                return false;
            }

            // While any own chip is still on the bar, only entry moves count, so the rest of the
            // board is not searched.
            if (HasChipsOnBar(boardData, firstPlayer))
            {
                var barMoves = GetDropChipFromBarMoves(boardData, dices, firstPlayer);
                if (barMoves.Count > 0)
                {
                    return true;
                }

                return false;
            }
            var availableMoves = false;
            var order = firstPlayer ? boardData.firstPlayerCellsIndicesOrder : boardData.secondPlayerCellsIndicesOrder;
            var chipsColorMoving = (firstPlayer ? 0 : 1);
            CellData movingPlayerCell = null;
            // Cells are tried in the player's move order, and the scan stops at the first cell
            // whose search succeeds. Each search also rewrites that cell's availableMoves on the
            // copied board.
            foreach (var cellIndex in order)
            {
                movingPlayerCell = boardData.cellsData[cellIndex];
                if (movingPlayerCell.IsEmpty)
                {
                    continue;
                }

                chipData = boardData.chipsData[movingPlayerCell.LastChipIndex];
                if (chipData.chipColor != chipsColorMoving)
                {
                    continue;
                }
                
                List<List<ChipMove>> movesChains; 
                // Called without the pruning flag, so this nested search starts no further
                // simulation through the flag branch.
                var result = StartFindAvailableMoves(boardData, dices, firstPlayer, boardData.cellsData.IndexOf(movingPlayerCell), out movesChains);
                if (result)
                {
                    availableMoves = true;
                    break;
                }
            }

            return availableMoves;
        }
        
        /// <summary>
        /// Depth-first search from selectedCellGlobalIndex. For each die, the target is the cell
        /// that many steps further along the player's cell order. If the target is available, the
        /// move is added and the search continues from it with that die removed. The output is a
        /// flat preorder list: dice 2 and 4 from local cell 10 give 10→12, 12→16, 10→14, 14→16,
        /// which GetMovesChains later splits. The board is never changed during the search.
        /// </summary>
        private static bool FindAvailableMoves(ShortBackgammonBoardData boardData, List<DiceNumber> diceNumbers,
            bool firstPlayer, int selectedCellGlobalIndex, int chipColor, bool allChipsInHouse, ChipData originChip, out List<ChipMove> moves, bool canRealizeAllDice)
        {
            moves = new List<ChipMove>();
            var order = firstPlayer ? boardData.firstPlayerCellsIndicesOrder : boardData.secondPlayerCellsIndicesOrder;
            var ok = false;
            foreach (var diceNumberWrap in diceNumbers)
            {
                var cellData = boardData.cellsData[selectedCellGlobalIndex];
                
                // Position along the player's order plus the die. For an order of length 24, local
                // 20 plus a 5 gives 25, which falls off the end and leaves only a bear-off to
                // consider.
                var indexLocal = Array.IndexOf(order, cellData.index) + diceNumberWrap.Value;
                if (indexLocal < order.Length)
                {
                    var endCell = boardData.cellsData[order[indexLocal]];
                    var endCellIndex = endCell.index;
                    if (CellAvailableForChip(boardData, endCellIndex, chipColor))
                    {
                        var moveForeward = new ChipMove(selectedCellGlobalIndex, endCellIndex, diceNumberWrap.Value);
                        ok = true;
                        moves.Add(moveForeward);
    
                        List<ChipMove> forwardMoves;
                        // Each branch gets its own list, so sibling branches still see this die.
                        var newDiceList = new List<DiceNumber>(diceNumbers);
                        newDiceList.Remove(diceNumberWrap);

                        if (FindAvailableMoves(boardData, newDiceList, firstPlayer, endCellIndex, chipColor, allChipsInHouse, originChip, out forwardMoves, canRealizeAllDice))
                        {
                            moves.AddRange(forwardMoves);
                        }
                    }
                }
            }
            
            // Проверка на возможность снять фишку с поля 
            if (allChipsInHouse)
            {
                // Bear-off moves are appended after the forward moves, at every level of the
                // recursion. At deeper levels the cell checked is the target on the unchanged
                // board, so an empty target yields no bear-off there.
                List<ChipMove> movesForDiscard;
                if (ChipFromCellBeDiscarded(boardData, selectedCellGlobalIndex, diceNumbers, firstPlayer, out movesForDiscard, canRealizeAllDice))
                {
                    ok = true;
                    moves.AddRange(movesForDiscard);
                }
            }
            return ok;
        }
        
        /// <summary>
        /// A cell is blocked only when it holds more than one chip and its first chip has another
        /// colour. Empty cells, own stacks and a single opposing chip all accept the chip; the last
        /// case is a hit.
        /// </summary>
        private static bool CellAvailableForChip(ShortBackgammonBoardData boardData, int cellIndex, int color)
        {
            var chips = boardData.cellsData[cellIndex].chips;

            var available = true;
            if (chips.Count > 1 && boardData.chipsData[chips[0]].chipColor != color)
            {
                available = false;
            }

            return available;
        }
        
        // Метод который пытается определить можно ли снять какую-либо фишку с доски
        public static bool ChipFromCellBeDiscarded(ShortBackgammonBoardData boardData, int globalCellIndex,
            List<DiceNumber> diceNumbers, bool firstPlayerIsMoving, out List<ChipMove> movesForDiscard, bool canRealizeAllDice)
        {
            // diceMustHasValue is the distance to bearing off: with an order of length 24 and the
            // chip at local 21 it is 3. Three ways are tried: a die of exactly that value, two or
            // more dice whose running sum reaches it, and, after the loop, a larger die.
            movesForDiscard = new List<ChipMove>();
            var cellData = boardData.cellsData[globalCellIndex];

            if (cellData.IsEmpty)
            {
                return false;
            }

            var roundDicesForDiscard = new List<DiceNumber>();
            var cellsOrder = firstPlayerIsMoving ? boardData.firstPlayerCellsIndicesOrder : boardData.secondPlayerCellsIndicesOrder;
            var movingChipColor = firstPlayerIsMoving ? 0 : 1;
            var localCellIndex = Array.IndexOf(cellsOrder, cellData.index);
            var diceMustHasValue = cellsOrder.Length - localCellIndex;
            var saveVal = 0;
            var chainDices = new List<DiceNumber>();
            
            DiceNumber diceWithMaxValue = null;
            foreach (var diceNumberWrap in diceNumbers)
            {
                if (diceNumberWrap.Value == diceMustHasValue)
                {
                    var endCell = -1;
                    var move = new ChipMove(globalCellIndex, endCell, diceNumberWrap.Value);
                    var ok = true;
                    // With canRealizeAllDice, an exact bear-off is accepted only if a move stays
                    // playable after it; otherwise the loop goes on to the next die.
                    if (canRealizeAllDice)
                    {
                        var board = boardData.Copy();
                        var dices = new List<DiceNumber>(diceNumbers);
                        var movesLeft = AvailableMovesInBoardDataAfterMove(board, dices, move, firstPlayerIsMoving);
                        if (!movesLeft)
                        {
                            ok = false;
                        }
                    }

                    if (ok)
                    {
                        movesForDiscard.Add(move);
                        return true;
                    }
                }

                // Keeps the last die that exceeds the distance, for the fallback after the loop.
                if (diceNumberWrap.Value > diceMustHasValue)
                {
                    diceWithMaxValue = diceNumberWrap;
                }

                saveVal += diceNumberWrap.Value;
                roundDicesForDiscard.Add(diceNumberWrap);

                // Skips until the running sum equals the distance using more than the current die
                // alone. With distance 5 and dice 2 then 3, the sum after the 2 is 2 and is
                // skipped; after the 3 it is 5, which differs from 3, so the chain 2, 3 is tried.
                // Once the sum passes the distance, positive dice can never bring it back to
                // equal. This path is not simulated under canRealizeAllDice.
                if (saveVal != diceMustHasValue || saveVal == diceNumberWrap.Value)
                {
                    continue;
                }

                chainDices.AddRange(roundDicesForDiscard);
                // The path is checked in roll order first, then reversed, and the order that
                // passes is the one used to build the moves. If both orders meet an opposing chip,
                // the loop is left and only the larger-die fallback remains.
                var pathFree = CheckForOpponentChipsOnDiscardPath(boardData, cellsOrder, localCellIndex, chainDices, movingChipColor);
                if (!pathFree)
                {
                    chainDices.Reverse();
                    pathFree = CheckForOpponentChipsOnDiscardPath(boardData, cellsOrder, localCellIndex, chainDices, movingChipColor);
                }

                if (!pathFree)
                {
                    break;
                }
                Debug.Log("Может быть удалена");
                var localIndexMove = localCellIndex;
                // Builds one move per die from the chip's cell. A step past the end becomes a
                // bear-off with end -1 and ends the chain: from local 19 with dice 2 then 3 in an
                // order of 24, the moves are 19→21 and then 21 off, since 21+3=24.
                foreach (var chainDice in chainDices)
                {
                    var moveForvard = localIndexMove + chainDice.Value;
                    if (moveForvard >= cellsOrder.Length)
                    {
                        moveForvard = -1;
                    }

                    var startCell = boardData.cellsData[cellsOrder[localIndexMove]].index;
                    var endCell = moveForvard != -1 ? boardData.cellsData[cellsOrder[moveForvard]].index : -1;
                    var move = new ChipMove(startCell, endCell, chainDice.Value);
                    movesForDiscard.Add(move);
                    if (moveForvard == -1)
                    {
                        break;
                    }
                    localIndexMove = moveForvard;
                }
                return true;
            }

            // A larger die bears off only when no earlier house cell's first chip has the colour
            // held in movingChipColor.
            if (diceWithMaxValue != null)
            {
                // houseLocalIndicesOfCell is -1 for a cell that is not in the house list; then no
                // earlier cell is checked.
                var ownChipOnEarlierCell = false;
                var houseIndices = firstPlayerIsMoving ? boardData.firstPlayerHouseIndices : boardData.secondPlayerHouseIndices;
                var houseLocalIndicesOfCell = Array.IndexOf(houseIndices, cellData.index);
                for (var i = 0; i < houseLocalIndicesOfCell; i++)
                {
                    var houseCellIndex = houseIndices[i];
                    var chips = boardData.cellsData[houseCellIndex].chips;
                    if (chips.Count > 0 && boardData.chipsData[chips[0]].chipColor == movingChipColor)
                    {
                        ownChipOnEarlierCell = true;
                        break;
                    }
                }

                if (!ownChipOnEarlierCell)
                {
                    var move = new ChipMove(globalCellIndex, -1, diceWithMaxValue.Value);
                    movesForDiscard.Add(move);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the running positions of a bear-off chain and fails if any landing cell inside the
        /// order has a top chip of another colour. Positions past the end are bear-offs and are
        /// ignored. Unlike CellAvailableForChip, a single opposing chip also fails the path.
        /// </summary>
        private static bool CheckForOpponentChipsOnDiscardPath(ShortBackgammonBoardData boardData, int[] movinPlayerCellsOrder, 
            int localCellIndex, List<DiceNumber> diceNumbersForDiscard, int chipColor)
        {
            var ok = true;
            var endCellLocalIndex = localCellIndex;
            foreach (var diceNumberInChain in diceNumbersForDiscard)
            {
                endCellLocalIndex += diceNumberInChain.Value;
                if (endCellLocalIndex >= movinPlayerCellsOrder.Length)
                {
                    continue;
                }
                var endCell = boardData.cellsData[movinPlayerCellsOrder[endCellLocalIndex]];
                if (endCell.IsEmpty)
                {
                    continue;
                }
                if (boardData.chipsData[endCell.LastChipIndex].chipColor != chipColor)
                {
                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// Splits the preorder list from FindAvailableMoves into chains that each start at the
        /// selected cell. A move is appended when it starts where the current chain's last move
        /// ended, and it opens a new chain when it starts at the selected cell. Any other move,
        /// such as a sibling branch deeper in the search, sets currentChain to -1. That move and
        /// the ones after it are then skipped until a move from the selected cell appears. For
        /// example, 10→12, 12→16, 10→14, 14→16 becomes [10→12, 12→16] and [10→14, 14→16].
        /// </summary>
        private static List<List<ChipMove>> GetMovesChains(List<ChipMove> moves, int selectedCellGlobalIndex)
        {
            var movesChains = new List<List<ChipMove>>();

            if (moves.Count == 0)
            {
                return movesChains;
            }
            
            movesChains.Add(new List<ChipMove>{moves[0]});
            var currentChain = 0;
            for (int i = 1; i < moves.Count; i++)
            {
                var move = moves[i];
                if (currentChain != -1)
                {
                    var chainList = movesChains[currentChain];
                    if (move.startCell == chainList[chainList.Count - 1].endCell)
                    {
                        chainList.Add(move);
                    }
                    else if (move.startCell == selectedCellGlobalIndex)
                    {
                        // currentChain always points at the last chain, so incrementing it gives
                        // the index of the chain added next.
                        currentChain++;
                        movesChains.Add(new List<ChipMove>{move});
                    }
                    else
                    {
                        currentChain = -1;
                    }
                }
                else
                {
                    if (move.startCell == selectedCellGlobalIndex)
                    {
                        currentChain = movesChains.Count;
                        movesChains.Add(new List<ChipMove>{move});
                    }
                }
            }

            return movesChains;
        }
    }
}
