/*
 * Base MonoBehaviour for a backgammon table: it turns chip and cell clicks, dialog buttons and
 * timers into JSON game messages published to the queue named by IncomingQueue, and it picks a
 * forced move from precomputed cell move lists. Each outgoing message carries gameId, the currency
 * from GameUtil.GetLastGameCurrency rather than the currency field, and the user hash.
 * selectedChip is the shared selection state: a cell click or a discard sends it, then clears it
 * along with the board highlights. The virtual members here return an empty queue name or false,
 * or do nothing, so a derived controller has to override them for messages to reach a queue and
 * for the player checks to pass.
 */
using ShortBackgammon;
using System;
using System.Collections.Generic;
using LongBackgammon;
using UnityEngine;

public class BackgammonGameController : MonoBehaviour
{
    public long gameId;
    public long currency;

    /// <summary>
    /// Chip chosen for the next move or discard, or null when nothing is selected. OnChipClick
    /// never assigns it directly; it asks the cell to select its top chip.
    /// </summary>
    public ChipView selectedChip;

    public UIController uiController;
    public Board board;
    public ShortBackgammonDiceController diceController;

    /// <summary>
    /// Records whether the last RNG prompt used the text input rather than the slider, so that
    /// RndTimerExpire reads the value from the same control.
    /// </summary>
    protected bool showRngInput;
    protected bool timeBankUsed;
    public RandomInput randomInput;
    public RandomSlider randomSliderOld;
    public RandomSlider randomSliderNew;
    public BackgammonRngController rngController;
    public bool autoDiscardInProccess;
    protected float pingTimer = 0;
    public bool bothPlayersWasDisconnected = false;
    public bool opponentWasDisconnected = false;
    public bool localPlayerDisconnected = false;

    /// <summary>
    /// Name of the queue that every outgoing message is published to; the base value is an empty
    /// string.
    /// </summary>
    public virtual string IncomingQueue
    {
        get
        {
            return "";
        }
    }

    public virtual bool GameIsActive
    {
        get
        {
            return false;
        }
    }

    public long GameId
    {
        get
        {
            return gameId;
        }
    }

    public Board Board { get { return board; } }

    public virtual string FirstPlayerRngHash { get; }
    public virtual string SecondPlayerRngHash { get; }

    public virtual bool LocalPlayerInitiator
    {
        get
        {
            return false;
        }
    }

    public virtual bool LocalPlayerIsMoving
    {
        get
        {
            return false;
        }
    }

    public virtual bool LocalPlayerInGame
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Looked up through the popup controller on every access, so it can be a different object from
    /// the randomSliderOld and randomSliderNew fields that RndTimerExpire reads.
    /// </summary>
    public RandomSlider randomSlider
    {
        get
        {
            return uiController.gamePopupController.GetRandomSlider();
        }
    }

    /// <summary>
    /// Publishes a confirm-player message for this game; DeclineOpponent builds the same message
    /// with only the action code changed.
    /// </summary>
    public void ConfirmOpponent()
    {
        string confirmMessage = JsonUtility.ToJson(new GameMessageData
        {
            action_id = AMQPMessagesCodes.CONFIRM_PLAYER,
            game_id = gameId,
            currency = GameUtil.GetLastGameCurrency(),
            user_hash = UserInfo.UserHash
        });
        AMQPConnectionManager.Instance.Publish(IncomingQueue, confirmMessage);
    }

    public void DeclineOpponent()
    {

        string confirmMessage = JsonUtility.ToJson(new GameMessageData
        {
            action_id = AMQPMessagesCodes.DECLINE_PLAYER,
            game_id = gameId,
            currency = GameUtil.GetLastGameCurrency(),
            user_hash = UserInfo.UserHash
        });
        AMQPConnectionManager.Instance.Publish(IncomingQueue, confirmMessage);
    }

    public void RevengeRequest()
    {
        // The revenge button is disabled before the request is sent, so a second press cannot send
        // another one.
        uiController.playerWinPopup.DisableRevengeButton();
        SendGameMessage(AMQPMessagesCodes.REVENGE_REQUEST);
    }

    public void CancelGame()
    {
        SendGameMessage(AMQPMessagesCodes.CANCEL_GAME);
    }

    // Выбираем фигурку кликом
    public virtual void SelectChip(ChipView chip)
    {
    }

    /// <summary>
    /// Unselects the chip's view and drops the reference; when nothing is selected it does nothing.
    /// </summary>
    public void ResetChipSelection()
    {
        if (selectedChip != null)
        {
            selectedChip.Selected = false;
            selectedChip = null;
        }
    }

    public void DiscardChip()
    {
        // Does nothing without a selection. After the discard request is published, the selection
        // and highlights are cleared at once, without waiting for a reply.
        if (selectedChip != null)
        {
            string message = JsonUtility.ToJson(new ChipDiscardRequestData
            {
                action_id = AMQPMessagesCodes.CHIP_DISCARD_REQUEST,
                game_id = gameId,
                currency = GameUtil.GetLastGameCurrency(),
                user_hash = UserInfo.UserHash,
                chipIndex = selectedChip.index
            });

            AMQPConnectionManager.Instance.Publish(IncomingQueue, message);

            ResetChipSelection();

            board.ResetCellsHighlight();
        }
    }

    public void OnChipClick(ChipView chip)
    {
        // Clicks are routed to the cell: a cell with no available move only plays the wrongChip
        // sound. Clicking a cell whose top chip is already selected turns the selection off. Any
        // other click selects that cell's top chip, which need not be the chip that was clicked.
        if (!chip.Cell.MoveAvailable)
        {
            FindObjectOfType<SoundSheduler>().PlayOneShotSound("wrongChip");
            return;
        }

        if(selectedChip != null)
        {
            var lastChip = chip.Cell.LastChip();
            if (selectedChip == lastChip)
            {
                // сбросить выделение
                ResetChipSelection();

                board.ResetCellsHighlight();

                return;
            }   
        }

        chip.Cell.SelectLastChip();
    }

    public void OnCellClick(CellView cell)
    {
        // Sends the selected chip's move to this cell as one request and clears the selection and
        // highlights locally; the board itself changes only when the server answers. Clicking the
        // cell that has the selected chip on top cancels the selection instead.
        if (selectedChip == null)
        {
            return;
        }

        if (selectedChip == cell.LastChip())
        {
            // сбросить выделение
            ResetChipSelection();

            board.ResetCellsHighlight();

            return;
        }

        var oldChip = selectedChip;
        
        string message = JsonUtility.ToJson(new ChipMoveRequestData
        {
            action_id = AMQPMessagesCodes.CHIP_MOVE_REQUEST,
            game_id = gameId,
            currency = GameUtil.GetLastGameCurrency(),
            user_hash = UserInfo.UserHash,
            chipIndex = oldChip.index,
            toCellIndex = cell.Index
        });

        AMQPConnectionManager.Instance.Publish(IncomingQueue, message);

        ResetChipSelection();

        board.ResetCellsHighlight();
    }

    /// <summary>
    /// Common envelope for simple actions; content defaults to an empty string.
    /// </summary>
    public void SendGameMessage(int actionId, string content = "")
    {
        string message = JsonUtility.ToJson(new GameMessageData
        {
            action_id = actionId,
            game_id = gameId,
            currency = GameUtil.GetLastGameCurrency(),
            user_hash = UserInfo.UserHash,
            content = content
        });

        AMQPConnectionManager.Instance.Publish(IncomingQueue, message);
    }

    public virtual void OneTouchChipMove(ChipView chipView)
    {
    }

    public virtual void PlayerDeclined()
    {
    }

    public void Reroll(int value)
    {
        diceController.RotateMoveSelectionDices(value, LocalPlayerInitiator);
    }

    public void NoMoves()
    {
        // The notification is shown only to the player whose turn it is; on the other side nothing
        // happens.
        if (LocalPlayerIsMoving)
        {
            uiController.ShowNotification(LocalizationManager.LangDictionary["NoMoves"]);
        }
    }

    public void DoublingCancel()
    {
        ShowRndAfterDoubleCancel();
    }

    public virtual void ShowRngSlider(float delay, int genIndex)
    {
    }

    /// <summary>
    /// Starts the RNG step after a doubling is cancelled. With the auto-random option it submits at
    /// once. Otherwise it shows the text input (5 s timer) when both the account and the setting
    /// allow it, or the slider (3 s timer), and RndTimerExpire submits if the player has not.
    /// </summary>
    private void ShowRndAfterDoubleCancel()
    {
        if (ApplicationSettings.GetAutoRandomOption())
        {
            AutoRandom();
        }
        else
        {
            showRngInput = UserDataManager.Instance.rngInputAvailable && ApplicationSettings.GetRngInputOption();

            float timerDuration = showRngInput ? 5 : 3;

            if (showRngInput)
            {
                randomSlider.gameObject.SetActive(false);
                // The callback is set before the input is shown, so a value the player picks goes
                // straight to RngValueSelected.
                randomInput.onValueSelected = RngValueSelected;
                randomInput.ShowInput();
            }
            else
            {
                randomInput.gameObject.SetActive(false);
                randomSlider.ShowSlider();
                randomSlider.gameObject.SetActive(true);
                randomSlider.onSliderValueSelected = RngValueSelected;
            }

            // The timer goes over the local player's panel at the bottom; both old and new timer
            // views run.
            uiController.rngTimer.StartTimer(uiController.bottomTimerGameObject, Time.time, timerDuration, RndTimerExpire, false);
            uiController.rngTimerNew.StartTimer(uiController.bottomTimerGameObjectNew, Time.time, timerDuration, RndTimerExpire, false);
        }
    }

    protected void RndTimerExpire()
    {
        // Submits whatever the shown control holds when the timer runs out. An empty text input is
        // replaced by random characters of length 1 to 999, because Random.Range with int
        // arguments excludes its upper bound. In slider mode, each slider that is active in the
        // hierarchy submits its own value.
        if (showRngInput)
        {
            string randomChars = randomInput.Value;

            if (string.IsNullOrEmpty(randomChars))
                randomChars = RngController.GetRandomChars(UnityEngine.Random.Range(1, 1000));

            randomInput.Hide(false);

            RngValueSelected(randomChars);
        }
        else
        {
            if (randomSliderOld.gameObject.activeInHierarchy)
            {
                randomSliderOld.Hide(false);
                RngValueSelected(randomSliderOld.randomCharsAndNumber);
            }

            if (randomSliderNew.gameObject.activeInHierarchy)
            {
                randomSliderNew.Hide(false);
                RngValueSelected(randomSliderNew.randomCharsAndNumber);
            }
        }
    }

    protected void AutoRandom()
    {
        // Submits 1000 random characters without showing any control.
        RngValueSelected(RngController.GetRandomChars(1000));
    }

    protected void StopAutoRandom()
    {
        // Cancels any pending Invoke of AutoRandom scheduled on this behaviour; a call that has
        // already run is not affected.
        CancelInvoke("AutoRandom");
    }

    protected void RngValueSelected(string randomChars)
    {
        // Every RNG path ends here: the double button is made non-interactive and both RNG timer
        // views are hidden before the characters are passed to rngController.SendRngHash.
        uiController.SetDoubleButtonInteractable(false);
        uiController.rngTimer.gameObject.SetActive(false);
        uiController.rngTimerNew.gameObject.SetActive(false);
        rngController.SendRngHash(randomChars);
    }

    public void MenuButtonAction()
    {
        // Players get the in-game menu. Anyone not in the game as a player is asked to confirm
        // first, and only then is the exit-as-spectator message sent.
        if (!LocalPlayerInGame)
        {
            //когда игрок вышел в область ожидания
            uiController.ShowConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGoOut"], () =>
            {
                this.SendGameMessage(AMQPMessagesCodes.EXIT_GAME_AS_SPECTATOR);
            });
        }
        else
        {
            uiController.ShowIngameMenu();
        }
    }

    public void HideMoveTimer()
    {
        uiController.moveTimer.gameObject.SetActive(false);
        uiController.moveTimerNew.gameObject.SetActive(false);
        uiController.HideTimeBank();
    }

    public void TimeBankButtonAction()
    {
        // The time bank is marked as used and its button hidden before the request goes out.
        timeBankUsed = true;
        uiController.HideTimeBank();
        SendGameMessage(1029);
    }

    public void UndoButtonAction()
    {
        // Ignored unless it is the local player's turn.
        if (!LocalPlayerIsMoving) return;

        SendGameMessage(AMQPMessagesCodes.UNDO_MOVE);
    }

    public virtual void GameOver()
    {
    }

    public virtual void TimeBankUsed(bool firstPlayer, int timeBankLeft)
    {
    }

    public virtual void TimeBankUseError(bool firstPlayer, int timeBankLeft)
    {
    }

    protected virtual void LeaveGame()
    {
    }

    public virtual void StartRevengeGame(long gameId)
    {

    }

    public void CancelRevengeGame(int errorCode, string content = "")
    {
        // Only players react. Both revenge popups are closed, then a dialog explains each known
        // error code: most codes lead to LeaveGame, while UNDER_CONSTRUCTION quits the
        // application. An unlisted code closes the popups without any message. The trailing 10 is
        // passed to each dialog unchanged.
        if (!LocalPlayerInGame) return;

        uiController.playerWinPopup.gameObject.SetActive(false);
        uiController.revengeWaitPopup.SetActive(false);

        if (errorCode == ResponseCodes.GAME_NOT_EXISTS)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
                LocalizationManager.LangDictionary["Different.OpponentCameOut"],
                LeaveGame, 10
            );
        }
        else if (errorCode == ResponseCodes.NO_FUNDS)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
                LocalizationManager.LangDictionary["Different.OnePlayerNoFunds"],
                LeaveGame, 10
            );
        }
        else if (errorCode == ResponseCodes.UNDER_CONSTRUCTION)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
                LocalizationManager.LangDictionary["ResponseCodes.UNDER_CONSTRUCTION"] + content,
                () => { Application.Quit(); }, 
                10
            );
        }
        else if (errorCode == ResponseCodes.UNDER_CONSTRUCTION_SB)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
                LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_SB"] + content,
                LeaveGame, 10
            );
        }
        else if (errorCode == ResponseCodes.UNDER_CONSTRUCTION_LB)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
                LocalizationManager.LangDictionary["UNDER_CONSTRUCTION_LB"] + content,
                LeaveGame, 10
            );
        } else if (errorCode == TournamentMessagesCodes.TOURNAMENT_IS_SOON)
        {
            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"],
            "В ближайшее время начнется турнир, вы не можете начать новую игру",
                    LeaveGame, 10
                    );
        }
    }

    public virtual void CheckOpponentConnection()
    {
    }

    public virtual void CheckGamersConnection()
    {
    }

    public virtual void LocalPlayerDisconnected()
    {
    }

    public void LocalPlayerConnected()
    {
        Debug.Log("Local player connected");
        // Only clears the flag; no UI is changed.
        localPlayerDisconnected = false;
    }

    //возвращает ход, который надо произвести. Если возвращает null, то обязательного хода нет
    protected List<ChipMove> GetMandatoryMove(List<CellData> cellsData, List<DiceNumber> diceNumbers)
    {
        //все допустимые ходы
        List<List<ChipMove>> allMoves = new List<List<ChipMove>>();
        //ячейки, из которых производится ход
        List<CellData> cellData = new List<CellData>();

        // Collects every cell that has a move and pools all of their chains in allMoves. If
        // exactly one cell can move, that cell's first chain is forced, and with two or more chips
        // there only its first step is returned. Example: cell 5 holds three chips and its first
        // chain is 5→8 then 8→12, so the result is just [5→8]; with a single chip the whole chain
        // comes back. Otherwise, the first die value that has only one possible move gives a
        // one-step result. Null means there is no forced move, which includes the case where no
        // cell can move.
        foreach (CellData cell in cellsData)
        {
            if (cell.availableMoves.Count > 0)
            {
                cellData.Add(cell);
                allMoves.AddRange(cell.availableMoves);
            }
        }

        //если ходить можно только из одной ячейки
        if (cellData.Count == 1)
        {
            //если в ячейке больше одной фишки, делается только первый шаг цепочки
            if (cellData[0].chips.Count > 1)
            {
                List<ChipMove> move = new List<ChipMove>();
                move.Add(cellData[0].availableMoves[0][0]);

                return move;
            }

            return cellData[0].availableMoves[0];
        }

        //если для значения кости есть только один ход, надо сделать этот ход
        foreach (DiceNumber diceNumber in diceNumbers)
        {
            ChipMove chipMove;

            // Dice are tried in list order, so when several dice each have a single move, the
            // first such die wins.
            if (OnlyOneMoveForDice(diceNumber, allMoves, out chipMove))
            {
                List<ChipMove> chainMove = new List<ChipMove>();
                chainMove.Add(chipMove);
                return chainMove;
            }
        }

        return null;
    }

    //есть ли для значения кости только один ход
    protected bool OnlyOneMoveForDice(DiceNumber diceNumber, List<List<ChipMove>> allMoves, out ChipMove chipMove)
    {
        // Scans every step of every chain for the die value. The first match must be the first
        // step of its chain, or the answer is false. Later matches must go from the same start
        // cell to the same end cell. Example with die 3 and chains [2→5], [2→5, 5→10 on a 5],
        // [7→12 on a 5]: both 3-steps are 2→5, so it returns true with 2→5. A further chain
        // starting 9→12 on a 3 would make it return false.
        chipMove = null;

        foreach (List<ChipMove> chain in allMoves)
        {
            for (int i = 0; i < chain.Count; i++)
            {
                ChipMove move = chain[i];

                //найден ход с этим значением кости
                if (move.diceNumber == diceNumber.Value)
                {
                    //первый найденый ход для этой кости
                    if (chipMove == null)
                    {
                        //ход был первым в цепочке, он подходит
                        if (i == 0)
                        {
                            chipMove = move;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //ход не совпадает с найденым
                        if (chipMove.startCell != move.startCell || chipMove.endCell != move.endCell)
                        {
                            chipMove = null;
                            return false;
                        }
                    }
                }
            }
        }

        //ход для кости найден и он единственный
        return chipMove != null;
    }

    protected void Move(List<ChipMove> chain, List<CellData> cellsData)
    {
        // The position in cellsData is taken as the cell index, and the moved chip is the top chip
        // of the chain's start cell. Only the last end cell is sent, so a multi-step chain becomes
        // a single move request.
        var chipIndex = cellsData[chain[0].startCell].LastChipIndex;
        var toCellIndex = chain[chain.Count - 1].endCell;
        string message = JsonUtility.ToJson(new ChipMoveRequestData
        {
            action_id = AMQPMessagesCodes.CHIP_MOVE_REQUEST,
            game_id = gameId,
            currency = GameUtil.GetLastGameCurrency(),
            user_hash = UserInfo.UserHash,
            chipIndex = chipIndex,
            toCellIndex = toCellIndex
        });

        AMQPConnectionManager.Instance.Publish(IncomingQueue, message);
    }
}
