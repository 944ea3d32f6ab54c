/*
 * Checks on the client that each player's moves use dice that agree with a committed random-number
 * exchange. For every rngGenIndex, RngHashesCheck pins both players' hashes and revealed number
 * strings on first sight and compares later updates against them, verifying each revealed string
 * with RngController.HashForSecretString. Once both strings are known, MovesCheck derives the dice
 * with RngController.GetRNG and matches board changes since lastGame against them. Dice already
 * consumed are tracked in checkedNumbers, and dice spent on chips moving to cell -1 are tracked in
 * lastDiscardNumbers. Any mismatch sends a PlayerWarning game message through
 * BackgammonGameController.
 */
using System.Collections.Generic;
using UnityEngine;
using ShortBackgammon;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;
using System;

namespace ShortBackgammon {
    public class ShortBackgammonRngChecker : MonoBehaviour {

    	/// <summary>
    	/// One entry per rngGenIndex, created the first time that index is seen and removed only by
    	/// ResetData.
    	/// </summary>
    	Dictionary<int, LocalRngHistoryItem> localRngHistory = new Dictionary<int, LocalRngHistoryItem>();

        /// <summary>
        /// Dice already matched to moves for the current rngGenIndex; the same value can appear
        /// more than once after doubles. Cleared when a new index starts.
        /// </summary>
        List<DiceNumber> checkedNumbers = new List<DiceNumber>();

        /// <summary>
        /// Previous game state that board changes are measured against. It is set to the incoming
        /// game when a new index begins and after each update that passes the hash checks.
        /// </summary>
        ShortBackgammonGame lastGame;

        /// <summary>
        /// Stack of dice groups, one per chip that reached cell -1, so a returning chip can release
        /// the most recent group. Not cleared when a new index starts.
        /// </summary>
        List<List<DiceNumber>> lastDiscardNumbers = new List<List<DiceNumber>>();

        public void ResetData() {
            lastGame = null;
            checkedNumbers.Clear();
            localRngHistory.Clear();
            lastDiscardNumbers.Clear();
        }

    	/// <summary>
    	/// Must be called with each successive game state. On a new rngGenIndex, lastGame becomes
    	/// the current game, so that first update's board comparison finds no moved chips. If the
    	/// hash checks fail, lastGame stays unchanged and the move check is skipped.
    	/// </summary>
    	public void GameUpdated(ShortBackgammonGame game) {
            int index = game.rngGenIndex;
            LocalRngHistoryItem historyItem = null;
            if (localRngHistory.ContainsKey(index)) {
                historyItem = localRngHistory[index];
            } else {
                historyItem = new LocalRngHistoryItem();
                lastGame = game;
                checkedNumbers.Clear();
                localRngHistory[index] = historyItem;
            }

            if (!RngHashesCheck(game, historyItem)) {
                return;
            }

            MovesCheck(game, historyItem);

            lastGame = game;
    	}

        /// <summary>
        /// Each of the four values is recorded on first sight and must match on every later update.
        /// Hashes are handled before number strings so the stored hash is in place when a revealed
        /// string is verified against it. An empty number string is not stored as a reveal and is
        /// read again on the next update. Returns false after sending the first warning found.
        /// </summary>
        private bool RngHashesCheck(ShortBackgammonGame game, LocalRngHistoryItem historyItem) {
            if (historyItem.firstRngHash != "") {
                if (historyItem.firstRngHash != game.firstPlayerRngHash) {
    	    		FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.RngHashDoesNotMatch).ToString());
                    return false;
                }
            } else {
                Logger.Log("First hash: " + game.firstPlayerRngHash, game.game_id);
                historyItem.firstRngHash = game.firstPlayerRngHash;
            }

            if (historyItem.secondRngHash != "") {
                if (historyItem.secondRngHash != game.secondPlayerRngHash) {
    	    		FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.RngHashDoesNotMatch).ToString());
                    return false;
                }
            } else {
                historyItem.secondRngHash = game.secondPlayerRngHash;
            }

            if (historyItem.firstRngNumbers != "") {
                if (historyItem.firstRngNumbers != game.gameRngData.rng_string_ini_user) {
    	    		FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedRngNumbersReplacement).ToString());
                    return false;
                }
            } else {
                historyItem.firstRngNumbers = game.gameRngData.rng_string_ini_user;
                if (historyItem.firstRngNumbers != "") {
                    // A newly revealed first string must hash to the first hash stored earlier;
                    // otherwise FailedNumbersComparison is sent.
                    string controlHash = RngController.HashForSecretString(historyItem.firstRngNumbers);
                    if (controlHash != historyItem.firstRngHash) {
                        Logger.LogError("FIRST NUMBERS COMPARSION ERROR!!! rngIndex: " + game.rngGenIndex + ", historyItem.firstRngNumbers: " + historyItem.firstRngNumbers + ", controlHash: " + controlHash + ", historyItem.firstRngHash: " + historyItem.firstRngHash, game.game_id);
                        FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedNumbersComparison).ToString());
                        return false;
                    }
                }
            }

            if (historyItem.secondRngNumbers != "") {
                // Once stored, the second player's string must stay the same on every later
                // update.
                if (historyItem.secondRngNumbers != game.gameRngData.rng_string_join_user) {
                    Logger.LogError("SECOND NUMBERS REPLACE ERROR!!! rngIndex: " + game.rngGenIndex + ", historyItem.secondRngNumbers: " + historyItem.secondRngNumbers + ", game.gameRngData.rng_string_join_user: " + game.gameRngData.rng_string_join_user, game.game_id);
    	    		FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedRngNumbersReplacement).ToString());
                    return false;
                }
            } else {
                Logger.Log("Second numbers: " + game.gameRngData.rng_string_join_user, game.game_id);
                historyItem.secondRngNumbers = game.gameRngData.rng_string_join_user;
                if (historyItem.secondRngNumbers != "") {
                    string controlHash = RngController.HashForSecretString(historyItem.secondRngNumbers);
                    if (controlHash != historyItem.secondRngHash) {
                        Logger.LogError("SECOND NUMBERS COMPARSION ERROR!!! rngIndex: " + game.rngGenIndex + ", historyItem.secondRngNumbers: " + historyItem.secondRngNumbers + ", controlHash: " + controlHash + ", historyItem.secondRngHash: " + historyItem.secondRngHash, game.game_id);
                        FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedNumbersComparison).ToString());
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares each chip's cell index in game with its index in lastGame. Chips reaching -1
        /// are matched to dice at once. Forward moves and moves out of -2 are collected into
        /// usedNumbers and checked together at the end, while backward moves and moves into -2
        /// release dice through ChipUndo. Stops at the first failure after sending
        /// FailedMovesCheck.
        /// </summary>
        private void MovesCheck(ShortBackgammonGame game, LocalRngHistoryItem historyItem) {
            //check if used number are correct
            if (historyItem.firstRngNumbers != "" && historyItem.secondRngNumbers != "") {
                //we have both rng numbers
                historyItem.dices = RngController.GetRNG(historyItem.firstRngNumbers, historyItem.secondRngNumbers);
            }

            // dices stays null until both strings are revealed, so no moves are checked before
            // then.
            if (historyItem.dices != null)  {
                List<DiceNumber> usedNumbers = new List<DiceNumber>();
                foreach (ChipData chip in game.boardData.chipsData) {
                    // Chips off the board (-1) in both the previous and current state are
                    // skipped; a chip borne off or brought back is checked below.
                    if (chip.cellIndex != -1 || lastGame.boardData.chipsData[chip.chipIndex].cellIndex != -1) {
                        var curIndex = chip.cellIndex;
                        var lastIndex = lastGame.boardData.chipsData[chip.chipIndex].cellIndex;

                        if (curIndex == -1) {
                            List<DiceNumber> availableDiceNumbers = new List<DiceNumber>();
                            var r1 = historyItem.dices[0];
                            var r2 = historyItem.dices[1];
                            availableDiceNumbers.Add(new DiceNumber(r1));
                            availableDiceNumbers.Add(new DiceNumber(r2));
                            // Doubles give four moves of the same value; for example, 4 and 4
                            // yields 4, 4, 4, 4.
                            if (r1 == r2) {
                                availableDiceNumbers.Add(new DiceNumber(r1));
                                availableDiceNumbers.Add(new DiceNumber(r2));
                            }

                            //clean checked numbers from current available
                            for (int i = 0; i < checkedNumbers.Count; i++) {
                                availableDiceNumbers.Remove(
                                    availableDiceNumbers.Find(d => d.Value == checkedNumbers[i].Value)
                                );
                            }

                            bool isIdentified = false;
                            // The step count is the chip's distance to the end of the mover's cell
                            // order. For example, position 21 of 24 gives 3 steps.
                            int[] order = lastGame.firstPlayerIsMoving ? lastGame.boardData.firstPlayerCellsIndicesOrder : lastGame.boardData.secondPlayerCellsIndicesOrder;
                            int chipSteps  = order.Length - Array.IndexOf(order, lastIndex);

                            DiceNumber maxNumber = null;
                            List<DiceNumber> findedNumber = new List<DiceNumber>();
                            int sum = 0;
                            // Tries an exact die first, then a running sum of the leading dice,
                            // and finally the last larger die seen. Example: with dice 2 and 6 and
                            // 3 steps, 2 neither matches nor exceeds (sum 2); 6 exceeds, so
                            // maxNumber becomes 6 (sum 8); nothing matched, so 6 is taken.
                            for (int i = 0; i < availableDiceNumbers.Count; i++) {
                                var availableDiceNumber = availableDiceNumbers[i];

                                if (chipSteps == availableDiceNumber.Value) {
                                    isIdentified = true;
                                    findedNumber.Add(availableDiceNumber);
                                    checkedNumbers.Add(availableDiceNumber);
                                    break;
                                } else {
                                    if (availableDiceNumber.Value > chipSteps) {
                                        maxNumber = availableDiceNumber;
                                    }
                                }

                                sum += availableDiceNumber.Value;
                                if (sum == chipSteps) {
                                    for (int j = 0; j <= i; j++) {
                                        findedNumber.Add(availableDiceNumbers[j]);
                                        checkedNumbers.Add(availableDiceNumbers[j]);
                                    }

                                    isIdentified = true;
                                    break;
                                }
                            }

                            if (!isIdentified && maxNumber != null) {
                                isIdentified = true;
                                findedNumber.Add(maxNumber);
                                checkedNumbers.Add(maxNumber);
                            }

                            if (!isIdentified) {
                    			Logger.LogError("BOARD CHECK ERROR!!!", game.game_id);
    		    				FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedMovesCheck).ToString());
                                return;
                            }

                            // The dice used for this chip are pushed so they can be released if
                            // the chip comes back.
                            lastDiscardNumbers.Add(findedNumber);

                            continue;
                        }
                        // A chip that was borne off and is back on the board pops the most
                        // recently recorded dice group, whichever chip it was recorded for, and
                        // removes those dice from checkedNumbers. With nothing recorded, this
                        // counts as a failed check.
                        if (lastIndex == -1) {
                            if (lastDiscardNumbers.Count > 0) {
                                List<DiceNumber> lastDiscardedNumbers = lastDiscardNumbers[lastDiscardNumbers.Count - 1];
                                lastDiscardNumbers.Remove(lastDiscardedNumbers);
                                foreach (DiceNumber lastDiscardNumber in lastDiscardedNumbers) {
                                    checkedNumbers.Remove(lastDiscardNumber);
                                }
                            } else {
                    			Logger.LogError("BOARD CHECK ERROR!!!", game.game_id);
    		    				FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedMovesCheck).ToString());
                                return;
                            }
                            continue;
                        }
                        if (curIndex != lastIndex) {
                            int[] indices = lastGame.firstPlayerIsMoving ? lastGame.boardData.firstPlayerCellsIndicesOrder : lastGame.boardData.secondPlayerCellsIndicesOrder;
                            int lastPosition = Array.IndexOf(
                                indices
                                , lastIndex
                            );
                            int curPosition = Array.IndexOf(
                                indices
                                , curIndex
                            );

                            // Only chips of the moving side's color count for moves out of or into
                            // -2; color 0 is used when the first player is moving.
                            int movingChipColor = lastGame.firstPlayerIsMoving ? 0 : 1;
                            if (lastIndex == -2) {
                                if (chip.chipColor == movingChipColor) {
                                    // The die for a chip leaving -2 is its 1-based position in the
                                    // mover's order; for example, position 4 gives 5.
                                    DiceNumber usedNumber = new DiceNumber(curPosition + 1);
                                    usedNumbers.Add(usedNumber);
                                }

                                continue;
                            } else if (curIndex == -2) {
                                if (chip.chipColor == movingChipColor) {
                                    ChipUndo(new DiceNumber(lastPosition + 1));
                                }

                                continue;
                            }

                            // Distance between positions in the mover's order: moving from
                            // position 3 to 8 uses a 5, while moving from 8 back to 3 releases a
                            // 5.
                            int diff = curPosition - lastPosition;
                            if (diff > 0) {
                                DiceNumber usedNumber = new DiceNumber(diff);
                                usedNumbers.Add(usedNumber);
                            } else { //undo state
                                ChipUndo(new DiceNumber(Mathf.Abs(diff)));
                            }
                        }
                    }
                }

                // All forward moves of this update are matched together against the dice that are
                // still free.
                if (usedNumbers.Count > 0) {
                    if (!CheckRngHistroy(usedNumbers, historyItem.dices[0], historyItem.dices[1])) {
                        Logger.LogError("BOARD CHECK ERROR!!!", game.game_id);
                        FindObjectOfType<BackgammonGameController>().SendGameMessage((int)AMQPMessageTypes.PlayerWarning, ((int)PlayerWarningResults.FailedMovesCheck).ToString());
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Matches each used number against dice not yet in checkedNumbers, first as one equal die,
        /// otherwise as a running sum of the free dice in list order, adding every matched die to
        /// checkedNumbers. Returns true when every used number is matched. Example: dice 3 and 5,
        /// none checked, used [8]: no single 8, the sum goes 3 then 8, both dice are marked, and
        /// the result is true.
        /// </summary>
        public bool CheckRngHistroy(List<DiceNumber> usedNumbers, int r1, int r2) {
            if (localRngHistory.Count == 0) {
                return true;
            }

            List<DiceNumber> availableDiceNumbers = new List<DiceNumber>();
            availableDiceNumbers.Add(new DiceNumber(r1));
            availableDiceNumbers.Add(new DiceNumber(r2));
            if (r1 == r2) {
                availableDiceNumbers.Add(new DiceNumber(r1));
                availableDiceNumbers.Add(new DiceNumber(r2));
            }

            //clean checked numbers from current available
            for (int i = 0; i < checkedNumbers.Count; i++) {
                // Removes one free die per checked value, so with 4 and 4 rolled and one 4
                // checked, three 4s remain.
                availableDiceNumbers.Remove(
                    availableDiceNumbers.Find(d => d.Value == checkedNumbers[i].Value)
                );
            }

            int usedChecked = 0;
            foreach (DiceNumber usedNumber in usedNumbers) {
                bool foundEqual = false;
                foreach (DiceNumber availableDiceNumber in availableDiceNumbers) {
                    if (usedNumber.Value == availableDiceNumber.Value) {
                        foundEqual = true;
                        usedChecked += 1;
                        checkedNumbers.Add(availableDiceNumber);
                        // Removing from the list being enumerated is followed at once by break, so
                        // the enumeration never continues over the changed list.
                        availableDiceNumbers.Remove(availableDiceNumber);
                    
                        break;
                    }
                }

                if (!foundEqual) {
                    int sum = 0;
                    List<DiceNumber> findedNumbers = new List<DiceNumber>();
                    // Sums only run from the start of the free list: free dice 2, 3, 5 cannot
                    // cover a used 7, because the sums run 2, 5, 10.
                    foreach (DiceNumber availableDiceNumber in availableDiceNumbers) {
                        sum += availableDiceNumber.Value;
                        findedNumbers.Add(availableDiceNumber);
                        if (sum == usedNumber.Value) {
                            usedChecked += 1;
                            foreach (DiceNumber findedNumber in findedNumbers) {
                                checkedNumbers.Add(findedNumber);
                                availableDiceNumbers.Remove(findedNumber);
                            }
                            
                            break;
                        }
                    }
                }
            }

            return usedChecked == usedNumbers.Count;
        }

        /// <summary>
        /// Releases dice for a move that was taken back: first a single checked die equal to the
        /// number, otherwise the leading run of checked dice that sums to it. Example: with 3 and 5
        /// checked, undoing 8 finds no single 8, the sums run 3 then 8, and both dice are released.
        /// If nothing matches, checkedNumbers is left unchanged.
        /// </summary>
        public void ChipUndo(DiceNumber number) {
            foreach (DiceNumber checkedNumber in checkedNumbers) {
                if (checkedNumber.Value == number.Value) {
                    checkedNumbers.Remove(checkedNumber);
                    return;
                }
            }

            int sum = 0;
            List<DiceNumber> removingNumbers = new List<DiceNumber>();
            foreach (DiceNumber checkedNumber in checkedNumbers) {
                sum += checkedNumber.Value;
                removingNumbers.Add(checkedNumber);
                if (sum == number.Value) {
                    foreach (DiceNumber removingNumber in removingNumbers) {
                        checkedNumbers.Remove(removingNumber);
                    }

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Record for one rngGenIndex: the two committed hashes, the two revealed number strings and
    /// the dice derived from them. An empty string means the value has not been seen yet.
    /// </summary>
    public class LocalRngHistoryItem {
        public int[] dices;
        public string firstRngHash = "";
        public string secondRngHash = "";
        public string firstRngNumbers = "";
        public string secondRngNumbers = "";
    }
}
