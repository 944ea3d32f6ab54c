/*
 * Runs the client side of one short backgammon game scene. Each server snapshot goes to
 * UpdateGameState, which drops stale ones, keeps the newest in game and redraws the board, dice,
 * doubling cube, timers, pip counts and popups from it. Player actions (dragging or tapping chips,
 * doubling, revenge, giving up, the dice roll input) become messages through SendGameMessage or a
 * direct queue publish. Start reads the game id saved in PlayerPrefs, announces the player with a
 * per-game salt and wires the double buttons, and StartRevengeGame runs it again for a rematch.
 * Flags such as boardWasInit, usersInfoSet and the disconnect flags carry state between snapshots,
 * and delayed Invoke calls schedule mandatory moves, auto discards and the roll input.
 */
using ShortBackgammon.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ShortBackgammon
{
    /// <summary>
    /// Builds on BackgammonGameController, whose members (uiController, board, diceController,
    /// rngController, gameId, selectedChip, the disconnect flags and SendGameMessage) are used
    /// throughout. StartRevengeGame reuses the same instance for a rematch.
    /// </summary>
    public class ShortBackgammonGameController : BackgammonGameController
    {
        /// <summary>
        /// Set by the first UpdateGameState that orients and creates the board. StartRevengeGame
        /// does not clear it, so a rematch keeps the existing board layout.
        /// </summary>
        public bool boardWasInit;
        /// <summary>
        /// Becomes true once both player panels are filled, on the first snapshot outside
        /// OpponentWaiting and OpponentConfirmation. StartRevengeGame clears it so the rematch
        /// fills the panels again.
        /// </summary>
        public bool usersInfoSet;
        /// <summary>
        /// Latest accepted server snapshot. UpdateGameState replaces the reference rather than
        /// merging fields. The initial empty instance gives the properties an object to read before
        /// the first update.
        /// </summary>
        public ShortBackgammonGame game = new ShortBackgammonGame();

        /// <summary>
        /// Start reads the player key first and falls back to the spectator key. Game end and
        /// cancel delete both keys, and LeaveGame empties them.
        /// </summary>
        public const string LAST_SHORT_BACKGAMMON_GAME_ID_KEY = "lastShortBackgammonGameId";
        public const string LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY = "lastShortBackgammonSpectatorGameId";

        /// <summary>
        /// Receives every active snapshot while the local user is seated, and is reset for a
        /// rematch.
        /// </summary>
        [SerializeField] private ShortBackgammonRngChecker rngChecker;
        public ChipMoveController chipMoveController;

        /// <summary>
        /// Local clock minus server clock in milliseconds, refreshed on every accepted snapshot.
        /// Subtracting it from CurrentMillis.Millis estimates current server time. Example: local
        /// 10,000 and server 9,000 give 1,000, so a later local reading of 12,000 maps to server
        /// time 11,000.
        /// </summary>
        long serverTimeDiff;
        /// <summary>
        /// Server time of the newest accepted snapshot. Older snapshots are ignored; one with an
        /// equal time still passes.
        /// </summary>
        long lastMessageTime;

        /// <summary>
        /// Keeps the tournament-hall activator setup to the first snapshot only, even when that
        /// snapshot is then dropped as stale.
        /// </summary>
        bool tournamentHallActivatorSwitched;

        public override string IncomingQueue
        {
            // BarMove publishes to this queue directly instead of going through SendGameMessage.
            get { return AMQPConnectionManager.backgammonIncomingQueue; }
        }

        public override bool GameIsActive
        {
            get { return game != null && game.status == GameStatus.Active; }
        }

        public override string FirstPlayerRngHash
        {
            get { return game.firstPlayerRngHash; }
        }

        public override string SecondPlayerRngHash
        {
            get { return game.secondPlayerRngHash; }
        }

        public override bool LocalPlayerInitiator
        {
            // Compares the game's initiator id with the logged-in user. A spectator is never the
            // initiator, so spectators get false.
            get { return game.initiatorId == UserDataManager.Instance.id; }
        }

        public override bool LocalPlayerIsMoving
        {
            get
            {
                // True when the moving seat matches the local seat: initiator while the first
                // player moves, or non-initiator while the second moves. A spectator counts as
                // non-initiator, so this is also true during the second player's turn. The callers
                // here test or pass LocalPlayerInGame alongside it.
                return (game.firstPlayerIsMoving && LocalPlayerInitiator) ||
                       (!game.firstPlayerIsMoving && !LocalPlayerInitiator);
            }
        }

        public bool LocalPlayerIsSpectator
        {
            get
            {
                // Linear search of the gamer list for the local user id. An empty list counts as
                // spectating.
                List<Participant> gamers = game.GetGamers();
                bool spect = true;
                for (int i = 0; i < gamers.Count; i++)
                {
                    if (UserDataManager.Instance.id == gamers[i].user_id)
                    {
                        spect = false;
                        break;
                    }
                }
                return spect;
            }
        }

        public override bool LocalPlayerInGame
        {
            get
            {
                // Uses the local participant entry and its gamer flag instead of the gamer list. A
                // user with no participant entry counts as not in game.
                Participant localParticipant = game.GetLocalParticipant();

                if (localParticipant == null) return false;
                else
                {
                    return localParticipant.gamer;
                }
            }
        }

        void Start()
        {
            TimerTournamentData tdata;
            // In a timed tournament the tournament clock starts from the saved tournament data.
            if ((tdata = GameUtil.GetTimerTournamentData()) != null)
            {
                uiController.tGameTimer.StartTimer(tdata);
            }

            // Gives the chip drag controller its reference to this controller before any chip can
            // be selected.
            chipMoveController.gameController = this;

            string lastGameIdStr = PlayerPrefs.GetString(LAST_SHORT_BACKGAMMON_GAME_ID_KEY);
            string lastSpectatorGameIdStr = PlayerPrefs.GetString(LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY);
            // The player's saved id wins over the spectator's. If both are empty, long.Parse
            // throws, so one of the keys must hold a number before the scene loads.
            gameId = long.Parse(string.IsNullOrEmpty(lastGameIdStr) ? lastSpectatorGameIdStr : lastGameIdStr);
            uiController.CurrentGameId = gameId.ToString();

            // The second argument is whether the saved match points are non-zero.
            uiController.boardsController.SetupCurrencyImages(GameUtil.GetLastGameCurrency(), GameUtil.GetSBMatchPoints() != 0, false);

            GameSalt gameSalt = new GameSalt();
            string gameSaltData = PlayerPrefs.GetString("gameSalt", "");
            // The salt is stored together with the game id it belongs to. A reconnect into the
            // same game therefore sends the same salt again.
            if (!string.IsNullOrEmpty(gameSaltData)) gameSalt = JsonUtility.FromJson<GameSalt>(gameSaltData);

            string salt = gameSalt.salt;

            // A record for any other id gets a new salt from RngController.GenSalt(32). The new
            // salt is saved right away, so a crash before the next save cannot lose it.
            if (gameSalt.gameId != gameId)
            {
                gameSalt.salt = salt = RngController.GenSalt(32);
                gameSalt.gameId = gameId;
                PlayerPrefs.SetString("gameSalt", JsonUtility.ToJson(gameSalt));
                PlayerPrefs.Save();
            }

            Logger.Log("Send PLAYER_IN_GAME", gameId);
            // Announces the player to the server with this salt. For a rematch, the new game id
            // forces a new salt.
            SendGameMessage(AMQPMessagesCodes.PLAYER_IN_GAME, salt);

            // Start runs again for a rematch, so the listeners are added once only.
            uiController.DoubleButton.onClick.RemoveListener(DoubleButtonAction);
            uiController.DoubleButtonNew.onClick.RemoveListener(DoubleButtonAction);
            uiController.DoubleButton.onClick.AddListener(DoubleButtonAction);
            uiController.DoubleButtonNew.onClick.AddListener(DoubleButtonAction);
        }

        public void ExitButtonAction()
        {
            // Spectators only confirm leaving. Players see how heavy the loss would be before they
            // give up.
            uiController.HideIngameMenu();

            if (!LocalPlayerInGame)
            {
                uiController.ShowConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGoOut"], () => { SendGameMessage(AMQPMessagesCodes.EXIT_GAME_AS_SPECTATOR, ""); });
                return;
            }

            string ingameReasonText = "\n" + LocalizationManager.LangDictionary["Different.CountedDefeat"];

            // The loss factor stays 1 without asking GameUtil when the Jacoby rule is on and the
            // cube was never turned (rateFactor 1). Otherwise GameUtil computes it for the local
            // seat. Values 2 and 3 add the Mars or Coke line to the warning; any other value adds
            // nothing.
            int lossFactor = 1;
            if (!game.jacobyRule || game.rateFactor != 1)
            {
                lossFactor = GameUtil.GetPlayerLossFactor(game, LocalPlayerInitiator);
            }

            if (lossFactor == 2)
                ingameReasonText += " " + LocalizationManager.LangDictionary["Different.Mars"];
            else if (lossFactor == 3)
                ingameReasonText += " " + LocalizationManager.LangDictionary["Different.Coke"];

            // A zero maxPoints means a single money game, where one confirmation forfeits it. In a
            // match the popup offers two paths. The first callback forfeits with an empty payload.
            // The second asks again with the match-defeat text and sends the payload "match".
            if (game.matchData.maxPoints == 0)
            {
                // The UIController is looked up in the scene here rather than taken from the
                // uiController field.
                UIController controller = UnityEngine.Object.FindObjectOfType<UIController>();
                controller.gamePopupController.ShowGiveUpConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGiveUp"] + ingameReasonText, lossFactor,
                    () => { SendGameMessage(AMQPMessagesCodes.FORCE_END_GAME, ""); });
            }
            else
            {
                UIController controller = UnityEngine.Object.FindObjectOfType<UIController>();
                controller.ShowMatchGaveUpPopup(() => { SendGameMessage(AMQPMessagesCodes.FORCE_END_GAME, ""); },
                    () =>
                    {
                        UIController uiController = UnityEngine.Object.FindObjectOfType<UIController>();
                        uiController.ShowConfirmDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.ShureGiveUp"] + "\n" + LocalizationManager.LangDictionary["Different.MatchDefeat"] + ".", () => { SendGameMessage(AMQPMessagesCodes.FORCE_END_GAME, "match"); });
                    });
            }
        }

        public override void PlayerDeclined()
        {
            // Raises the menu-side decline popup flag before loading the menu. Only the player key
            // is deleted; the spectator key stays.
            MenuPopupsController.showPlayerDeclineGamePopup = true;
            PlayerPrefs.DeleteKey(LAST_SHORT_BACKGAMMON_GAME_ID_KEY);
            SceneManager.LoadScene("menu");
        }

        public void UpdateGameState(ShortBackgammonGame game)
        {
            // Sets the last-sent RNG index to one below the game's current index. The genIndex >
            // LastSendedHashRngIndex check in ShowRngSlider then lets the first roll's index
            // through. Example: rngGenIndex 4 stores 3, so a request for index 4 passes.
            if (game.gameState == "FirstMoveDiceGeneration")
            {
                BackgammonRngController.LastSendedHashRngIndex = game.rngGenIndex - 1;
            }

            // Runs once per controller and before the stale-message check. Tournament id 0 turns
            // the hall redirect off. Otherwise the activator gets the tournament id and the local
            // participant's club id.
            if (!tournamentHallActivatorSwitched)
            {
                tournamentHallActivatorSwitched = true;
                var activator = UnityEngine.Object.FindObjectOfType<TournamentHallActivator>();
                if (activator != null)
                {
                    if (game.tournamentData.tournamentId == 0)
                    {
                        activator.goToTournamentHall = false;
                    }
                    else
                    {
                        activator.goToTournamentHall = true;
                        activator.tournament_id = game.tournamentData.tournamentId;
                        activator.club_id = game.GetLocalParticipant().club_id;
                    }
                }
            }

            // Drops snapshots that arrive out of order, so lastMessageTime only moves forward.
            if (game.currentServerTime < lastMessageTime)
            {
                Logger.Log("Return because old message", game.game_id);
                return;
            }

            lastMessageTime = game.currentServerTime;

            // Any accepted snapshot after a local disconnect counts as a reconnect.
            if (localPlayerDisconnected)
            {
                LocalPlayerConnected();
            }

            // One game of a match has ended while the match goes on, so the status is still
            // Active. The winner is looked up by id; if no participant matches, the name and
            // avatar stay empty. The method returns before this.game is replaced, so the
            // controller keeps the previous snapshot until the next update.
            if (game.status == GameStatus.Active && game.gameState == "MatchGameEnded")
            {
                string winnerName = "";
                string avatar = "";

                for (int i = 0; i < game.participants.Count; i++)
                {
                    if (game.participants[i].user_id == game.winnerId)
                    {
                        winnerName = game.participants[i].nickname;
                        avatar = game.participants[i].avatar;
                    }
                }

                string matchEndText = winnerName + "\n" + LocalizationManager.LangDictionary["Wins"] + " " + game.matchData.winPoints
                    + " point.\n" + LocalizationManager.LangDictionary["SCORE"] + " " + game.matchData.firstPlayerPoints + ":"
                    + game.matchData.secondPlayerPoints;

                uiController.ShowWinMatchGamePopup(matchEndText, avatar, game);

                // The panel flagged false gets the local side's participant: the initiator when
                // the local user is the initiator or a spectator, otherwise the joiner. The panel
                // flagged true gets the other participant. The same pattern repeats below.
                uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetInitiatorParticipant() : game.GetJoinParticipant(), false, game.matchData, game.maxRateFactor, game);
                uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetJoinParticipant() : game.GetInitiatorParticipant(), true, game.matchData, game.maxRateFactor, game);

                return;
            }

            if (game.tournamentData.tournamentId == 0)
            {
                // A money game shows the current stake, startRate times rateFactor (for example
                // 100 x 4 = 400). A match shows startRate unchanged.
                uiController.boardsController.SetRate(game.matchData.maxPoints == 0 ? (game.startRate * game.rateFactor).ToString() : game.startRate.ToString());
            }
            else
            {
                uiController.SetTournamentName(game.tournamentData.tournamentName);
            }

            uiController.SpectatorsCount = game.GetSpectators().Count;

            // Compares against the previous snapshot before it is replaced. A change of mover
            // re-enables the time-bank button for the new turn.
            if (this.game.firstPlayerIsMoving != game.firstPlayerIsMoving)
            {
                timeBankUsed = false;
            }

            // Saved for the Ended and Canceled branches, which react to transitions such as a
            // revenge state turning into GameEnded.
            string prevGameState = this.game.gameState;

            this.game = game;

            // SetDicePosition repeats this cube placement, so both copies must change together.
            // While a doubling decision is pending, the cube keeps its position. After an auto
            // double it sits in the middle. Otherwise it goes to the first player's side when
            // lastDoubleByFirstPlayer is false and to the second player's side when it is true.
            // The first player is drawn at the bottom for the initiator and for spectators.
            if (game.rateFactor > 1)
            {
                uiController.doubleDice.gameObject.SetActive(true);
                uiController.doubleDice.SetValue(game.rateFactor);

                if (game.gameState != "FirstPlayerDoubling" && game.gameState != "SecondPlayerDoubling")
                {
                    RectTransform doubleDicePosition = uiController.middleDoubleDicePosition;

                    if (!game.autoDoubleWasUsed)
                    {
                        bool firstPlayerIsDoubleInitiator = !game.lastDoubleByFirstPlayer;
                        RectTransform firstPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.bottomDoubleDicePosition : uiController.topDoubleDicePosition;
                        RectTransform secondPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.topDoubleDicePosition : uiController.bottomDoubleDicePosition;
                        doubleDicePosition = firstPlayerIsDoubleInitiator ? firstPlayerPosition : secondPlayerPosition;
                    }

                    uiController.doubleDice.SetPosition(doubleDicePosition);
                }
            }
            else if (uiController.doubleDice.gameObject.activeInHierarchy && game.rateFactor == 1)
            {
                uiController.doubleDice.Reset(uiController.middleDoubleDicePosition);
            }

            // Fills the player panels once per game, skipping the waiting and confirmation states.
            if (!usersInfoSet && game.gameState != "OpponentWaiting" && game.gameState != "OpponentConfirmation")
            {
                usersInfoSet = true;

                uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetInitiatorParticipant() : game.GetJoinParticipant(), false, game.matchData, game.maxRateFactor, game);
                uiController.boardsController.UpdatePlayerInfo(LocalPlayerInitiator || !LocalPlayerInGame ? game.GetJoinParticipant() : game.GetInitiatorParticipant(), true, game.matchData, game.maxRateFactor, game);
            }

            // Board orientation is fixed once. The second seat's layout is used only when the
            // local user plays as joiner, so spectators see the initiator's orientation. Chips are
            // created after the slots, bars and cells are set up.
            if (!boardWasInit)
            {
                boardWasInit = true;

                bool localPlayerIsSecond = LocalPlayerInGame && !LocalPlayerInitiator;

                board.SetupDiscardSlots(LocalPlayerInitiator || !LocalPlayerInGame);
                board.SetupBarViews(localPlayerIsSecond);
                board.SetupShortBackgammonsCellsViews(localPlayerIsSecond);

                board.CreateChips();

                if (!LocalPlayerInGame)
                {
                    uiController.SetupSpectatorUI();
                }
            }

            // Refreshed on every accepted snapshot so the timer maths use the current server
            // offset (see the example on serverTimeDiff).
            serverTimeDiff = CurrentMillis.Millis - game.currentServerTime;

            diceController.UpdateDiceView(game, LocalPlayerInitiator);
            board.UpdateBoardView(game.boardData.chipsData, game.boardData.cellsData);

            // Each new snapshot releases the auto-discard guard, so StartAutoDiscard may act again
            // on the updated board.
            autoDiscardInProccess = false;

            // Pips are counted from the snapshot after the board view has been updated.
            CalculatePips();

            // Players track only their opponent's connection. Spectators track both gamers.
            if (LocalPlayerInGame)
            {
                CheckOpponentConnection();
            }
            else
            {
                CheckGamersConnection();
            }

            if (game.status == GameStatus.Active)
            {
                // While the local participant is marked disconnected, nothing below runs for an
                // active game.
                if (!game.GetLocalParticipant().connected)
                {
                    return;
                }

                // Joins both players' salts, first player's salt first, so both seats build the
                // same combined salt.
                RngController.GameRngSalt = game.firstPlayerSalt + game.secondPlayerSalt;

                if (LocalPlayerInGame)
                {
                    rngChecker.GameUpdated(game);
                }

                bool tournamentGame = game.tournamentData.tournamentId != 0;
                // The waiting-for-opponent message appears only outside tournaments. Tournament
                // players get the welcome popup instead, while waiting or during the first roll.
                uiController.SetPlayerWaitingMessage(!tournamentGame && game.gameState == "OpponentWaiting");

                if (tournamentGame && LocalPlayerInGame)
                {
                    if (game.gameState == "OpponentWaiting" || game.gameState == "FirstMoveDiceGeneration")
                    {
                        uiController.ShowTouranametWelcomePopup(game);
                    }
                }

                bool initiator = LocalPlayerInitiator;

                // Confirmation popups appear only in OpponentConfirmation and are hidden in every
                // other active state, so they close once the game moves on.
                if (game.gameState == "OpponentConfirmation")
                {
                    SetPlayerConfirmationUI();
                }
                else
                {
                    uiController.HideRemotePlayerConfirmationPopup();
                    uiController.HideRemotePlayerConfirmationWaitingPopup();
                }
                // The move timer runs only during PlayerMove. It stays hidden while the opponent
                // is shown as disconnected; CheckOpponentConnection restores it on reconnect.
                bool showMoveTimer = game.gameState == "PlayerMove";
                if (opponentWasDisconnected) showMoveTimer = false;

                if (showMoveTimer)
                {
                    UpdateMoveTimer();
                }
                else
                {
                    HideMoveTimer();
                }

                // When the doubling state names the other seat (initiator with
                // SecondPlayerDoubling, or joiner with FirstPlayerDoubling), the local player gets
                // the accept or decline dialog. When it names the local seat, the waiting popup
                // shows instead. Spectators satisfy the second test for either state, so they
                // always see the waiting popup.
                bool opponentShouldDecideDoubling = (LocalPlayerInitiator && game.gameState == "SecondPlayerDoubling") ||
                                                    (!LocalPlayerInitiator && game.gameState == "FirstPlayerDoubling");

                bool localPlayerShouldDecideDoubling = ((LocalPlayerInitiator || !LocalPlayerInGame) && game.gameState == "FirstPlayerDoubling") ||
                                                       ((!LocalPlayerInitiator || !LocalPlayerInGame) && game.gameState == "SecondPlayerDoubling");

                if (LocalPlayerInGame && opponentShouldDecideDoubling)
                {
                    string opponentDoublesText = LocalizationManager.LangDictionary["Different.OpponentDoubles"];
                    // The new stake is shown only in money games: startRate x rateFactor x 2, so
                    // 50 at factor 2 shows 200. Matches get an empty bet line.
                    string betText = game.matchData.maxPoints == 0 ? LocalizationManager.LangDictionary["Different.NewBet"] + ": " + (game.startRate* (game.rateFactor*2)) : "";
                    string acceptDoublingText = LocalizationManager.LangDictionary["Different.AcceptDoubling"] + "?";
                    string refuseToDoubleText = "(" + LocalizationManager.LangDictionary["Different.RefuseToDouble"] + ")";
                    string doublingText = string.Format("{0}\n{1}\n{2}\n{3}",
                        opponentDoublesText, betText, acceptDoublingText, refuseToDoubleText);

                    // The redouble (beaver) option needs the rule on, beaverWasUsed false, and the
                    // quadrupled factor within maxRateFactor. Factor 2 with max 8 allows it (8 <=
                    // 8); factor 4 with max 8 does not.
                    bool canUseBeaver = game.beaverRule && !game.beaverWasUsed && (game.rateFactor * 4) <= game.maxRateFactor;

                    bool isMatch = game.matchData.maxPoints != 0;
                    // The dialog amount is in points for a match (rateFactor x 2) and in currency
                    // for a money game. RedoubleRequest is the beaver callback.
                    float callAmount = isMatch ? game.rateFactor * 2 : game.startRate * (game.rateFactor * 2);
                    uiController.ShowDoublingConfirmDialog(LocalizationManager.LangDictionary["Doubling"],
                        doublingText,
                        callAmount,
                        DoubleRateConfirm,
                        isMatch,
                        DoubleRateDecline,
                        20f,
                        canUseBeaver,
                        RedoubleRequest);
                }

                if (localPlayerShouldDecideDoubling)
                {
                    uiController.ShowDoublingWaitingPopup();
                }
                else
                {
                    uiController.HideDoublingWaitingPopup();
                }
                // Hashes are picked by seat. Once both seats have published a hash and local
                // numbers exist, the local numbers are sent. This happens on every active snapshot
                // that meets the condition.
                string opponentHash = initiator ? game.secondPlayerRngHash : game.firstPlayerRngHash;
                string currentHash = initiator ? game.firstPlayerRngHash : game.secondPlayerRngHash;
                Logger.Log("opponentHash: " + opponentHash + ", current hash: " + currentHash + ", local numbers: " + rngController.localNumbers, game.game_id);
                if (opponentHash != "" && currentHash != "" && rngController.localNumbers != "")
                {
                    rngController.SendRngNumbers();
                }

                board.ResetAvailableMovesHighlight();

                // For the local mover, dice that cannot be used are made transparent. With no move
                // at all, the empty list makes both dice transparent. diceNumbers holds the two
                // dice as decimal digits. For a non-double roll such as 53, suppose only one value
                // is playable now and no simulated continuation uses the other. Then only the
                // playable value is passed. Doubles such as 44 skip this check.
                if (LocalPlayerIsMoving && LocalPlayerInGame)
                {
                    List<int> availableDice;
                    bool hasAvailableMoves = PlayerHasAvailableMoves(out availableDice);
                    string diceValue = game.diceNumbers.ToString();
                    if (!hasAvailableMoves)
                    {
                        diceController.SetDicesTransparent(game.firstPlayerIsMoving, new List<int>());
                    }
                    else if (diceValue.Length == 2 && diceValue[0] != diceValue[1] && availableDice.Count == 1)
                    {
                        List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);
                        // The simulation runs on a copy so the live snapshot's board is not
                        // changed.
                        if (!DiceAvailableAfterAnyMove(game.boardData.Copy(), diceNumbers, availableDice[0]))
                        {
                            diceController.SetDicesTransparent(game.firstPlayerIsMoving, availableDice);
                        }
                    }
                }

                // Undo is offered only to the local mover, and only when the snapshot allows it.
                if (LocalPlayerInGame && LocalPlayerIsMoving && game.undoAvailable)
                {
                    uiController.ShowUndoButton();
                }
                else
                {
                    uiController.HideUndoButton();
                }
                return;
            }

            if (game.status == GameStatus.Ended)
            { //End

                // Ended: closes all in-game UI and removes both saved ids.
                uiController.confirmDialog.gameObject.SetActive(false);
                board.ResetAvailableMovesHighlight();
                uiController.HideDoublingWaitingPopup();
                uiController.HideUndoButton();
                HideMoveTimer();
                uiController.HideIngameMenu();
                PlayerPrefs.DeleteKey(LAST_SHORT_BACKGAMMON_GAME_ID_KEY);
                PlayerPrefs.DeleteKey(LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY);

                if (LocalPlayerInGame)
                {
                    // A revenge offer is pending. The offering side (initiator with
                    // InitiatorRevenge, joiner with JoinRevenge) sees the wait popup. The other
                    // side gets the revenge confirm dialog, unless a confirm dialog is already
                    // open, so repeated snapshots do not reopen it.
                    if (game.gameState == "InitiatorRevenge" || game.gameState == "JoinRevenge")
                    {
                        bool localPlayerIsOffer = (LocalPlayerInitiator && game.gameState == "InitiatorRevenge") || (!LocalPlayerInitiator && game.gameState == "JoinRevenge");

                        if (localPlayerIsOffer)
                        {
                            uiController.revengeWaitPopup.SetActive(true);
                        }
                        else if (!uiController.confirmDialog.gameObject.activeInHierarchy)
                        {
                            uiController.confirmDialog.ShowDialog(LocalizationManager.LangDictionary["Revenge"],
                                LocalizationManager.LangDictionary["Different.OpponentOffersRevenge"],
                                RevengeConfirm,
                                RevengeDecline
                                , 10f
                            );
                        }
                    }
                    else
                    {
                        // A revenge state followed by GameEnded means the offer ended without a
                        // rematch. If the opponent left, that is reported. Otherwise the offering
                        // player is told it was refused. A receiving player who declined sees
                        // nothing.
                        if (game.gameState == "GameEnded" && (prevGameState == "InitiatorRevenge" || prevGameState == "JoinRevenge"))
                        {
                            bool revengeOffer = (LocalPlayerInitiator && prevGameState == "InitiatorRevenge") || (!LocalPlayerInitiator && prevGameState == "JoinRevenge");
                            bool opponentConnected = OpponentConnected(game);

                            if (!opponentConnected)
                            {
                                uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"], LocalizationManager.LangDictionary["OpponentDisconnected"]);
                            }
                            else if (revengeOffer)
                            {
                                uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Different.RevengeCancellation"], LocalizationManager.LangDictionary["OpponentRefused"]);
                            }
                        }

                        uiController.revengeWaitPopup.SetActive(false);
                    }
                }

                // Reason code 1 skips the result popup and leaves at once. Other reasons show the
                // popup unless it is already showing.
                if (game.endGameReason != 1)
                {
                    if (!uiController.playerWinPopup.gameObject.activeInHierarchy)
                    {
                        Participant initiator = game.GetInitiatorParticipant();
                        Participant joiner = game.GetJoinParticipant();

                        int normalWin = (int)game.startRate * game.rateFactor;
                        // With Jacoby on and the cube never turned, the snapshot's lossFactor is
                        // forced to 1 before any amount is derived, so higher loss factors are
                        // ignored.
                        if (game.jacobyRule && game.rateFactor == 1)
                        {
                            game.lossFactor = 1;
                        }
                        // Money-game amounts: startRate 100, rateFactor 2 and lossFactor 2 give
                        // winAmount 400 and winAmountForRevenge 400 + 200 = 600. In a match,
                        // normalWin and winAmount become startRate, while winAmountForRevenge
                        // keeps the money formula.
                        float winAmount = game.startRate * game.rateFactor * game.lossFactor;
                        float winAmountForRevenge = winAmount + (game.startRate * game.rateFactor);

                        if (game.matchData.maxPoints != 0)
                        {
                            normalWin = (int)game.startRate;
                            winAmount = game.startRate;
                        }

                        // The opponent is chosen relative to the local participant's initiator
                        // flag.
                        Participant opponent = game.GetLocalParticipant().initiator ? game.GetJoinParticipant() : game.GetInitiatorParticipant();
                        bool tournamentGame = game.tournamentData.tournamentId != 0;
                        // Each end cause is tested for both seats. The popups only need the kind
                        // of ending; winnerId says who won.
                        bool gaveUp = game.endGameReason == ShortBackgammonEndGameReason.FIRST_PLAYER_GAVE_UP || game.endGameReason == ShortBackgammonEndGameReason.SECOND_PLAYER_GAVE_UP;
                        bool leftGame = game.endGameReason == ShortBackgammonEndGameReason.FIRST_PLAYER_LEFT_GAME || game.endGameReason == ShortBackgammonEndGameReason.SECOND_PLAYER_LEFT_GAME;
                        bool timeOut = game.endGameReason == ShortBackgammonEndGameReason.FIRST_PLAYER_TIME_OUT || game.endGameReason == ShortBackgammonEndGameReason.SECOND_PLAYER_TIME_OUT;

                        if (!tournamentGame)
                        {
                            uiController.bothPlayersDisconnectedPopup.Hide();
                            // The last two arguments say whether the local user and the opponent
                            // appear in tournamentPlayers.
                            uiController.playerWinPopup.ShowPopup(initiator.user_id == game.winnerId, LocalPlayerInitiator, normalWin, (int)winAmountForRevenge, (int)winAmount, game.lossFactor, game.currency, LocalPlayerInGame, gaveUp, leftGame, timeOut, initiator.nickname, joiner.nickname, initiator.user_id, joiner.user_id, game.matchData, game.commission, game.tournamentPlayers.Contains(UserDataManager.Instance.id), game.tournamentPlayers.Contains(opponent.user_id));
                        }
                        else
                        {
                            uiController.tWelcomeWindow.Hide();
                            uiController.bothPlayersDisconnectedPopup.Hide();
                            uiController.tWinPopup.ShowPopup(initiator.user_id == game.winnerId, LocalPlayerInitiator, LocalPlayerInGame, initiator.nickname, joiner.nickname, initiator.user_id, joiner.user_id, gaveUp, leftGame, timeOut, game.lossFactor, game.matchData, game.tournamentData);
                        }
                    }
                }
                else
                {
                    GameOver();
                }
            }
            else if (game.status == GameStatus.Canceled)
            {
                // Canceled gets the same cleanup as Ended, followed by a message chosen by reason
                // code.
                uiController.confirmDialog.gameObject.SetActive(false);
                board.ResetAvailableMovesHighlight();
                uiController.HideDoublingWaitingPopup();
                uiController.HideUndoButton();
                HideMoveTimer();
                uiController.HideIngameMenu();
                PlayerPrefs.DeleteKey(LAST_SHORT_BACKGAMMON_GAME_ID_KEY);
                PlayerPrefs.DeleteKey(LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY);

                // Reason 1 leaves at once, except right after StartingAfterRevenge, when the
                // opponent-disconnected notice is shown first with GameOver as its callback.
                // BOTH_PLAYERS_GO_TO_TOURNAMENT shows a text fixed in the code, not from the
                // language dictionary, and stays in the scene. Any other code is shown with its
                // number, and GameOver runs from the popup's callback.
                switch (game.endGameReason)
                {
                    case 1:
                        if (prevGameState == "StartingAfterRevenge")
                        {
                            uiController.infoPopup.ShowDialog(LocalizationManager.LangDictionary["Error"],
                                             LocalizationManager.LangDictionary["OpponentDisconnected"] + "," +
                                             "\n" + LocalizationManager.LangDictionary["Different.GameCanceled"], GameOver, 5f);
                        }
                        else
                        {
                            GameOver();
                        }
                        break;
                    case ShortBackgammonEndGameReason.BOTH_PLAYERS_GO_TO_TOURNAMENT:
                        string title = "Внимание";
                        string text = "Оба игрока переходят в турнир\nИгра отменена, ставки возвращены игрокам.";
                        uiController.ShowInfoPopup(title, text);
                        break;
                    default:
                        uiController.ShowInfoPopup(LocalizationManager.LangDictionary["Error"],
                             LocalizationManager.LangDictionary["Different.UnexpectedErrorGameCanceled"] + "\n"
                             + LocalizationManager.LangDictionary["ErrorCode"] + ": " + game.endGameReason, 20f, () =>
                             {
                                 GameOver();
                             });
                        break;
                }
            }
        }

        public void SetDicePosition()
        {
            // Applies the cube placement rules from UpdateGameState to the current snapshot; see
            // the rules there.
            if (game.rateFactor > 1)
            {
                uiController.doubleDice.gameObject.SetActive(true);
                uiController.doubleDice.SetValue(game.rateFactor);

                if (game.gameState != "FirstPlayerDoubling" && game.gameState != "SecondPlayerDoubling")
                {
                    RectTransform doubleDicePosition = uiController.middleDoubleDicePosition;

                    if (!game.autoDoubleWasUsed)
                    {
                        bool firstPlayerIsDoubleInitiator = !game.lastDoubleByFirstPlayer;
                        RectTransform firstPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.bottomDoubleDicePosition : uiController.topDoubleDicePosition;
                        RectTransform secondPlayerPosition = LocalPlayerInitiator || !LocalPlayerInGame ? uiController.topDoubleDicePosition : uiController.bottomDoubleDicePosition;
                        doubleDicePosition = firstPlayerIsDoubleInitiator ? firstPlayerPosition : secondPlayerPosition;
                    }

                    uiController.doubleDice.SetPosition(doubleDicePosition);
                }
            }
            else if (uiController.doubleDice.gameObject.activeInHierarchy && game.rateFactor == 1)
            {
                uiController.doubleDice.Reset(uiController.middleDoubleDicePosition);
            }
        }

        void CalculatePips()
        {
            // Pip count per color from the snapshot, where a cell's owner is read from its top
            // chip. Color 0 counts 24 - index per chip and color 1 counts index + 1, so each runs
            // from 24 down to 1 toward its own home.
            int firstPips = 0;
            int secondPips = 0;

            int firstChips = 0;
            int secondChips = 0;

            foreach (CellData referenceCell in game.boardData.cellsData)
            {
                int chipsCount = referenceCell.chips.Count;

                if (chipsCount > 0)
                {
                    if (game.boardData.chipsData[referenceCell.LastChipIndex].chipColor == 0)
                    {
                        firstChips += chipsCount;
                        firstPips += chipsCount * (24 - referenceCell.index);
                    }
                    else
                    {
                        secondChips += chipsCount;
                        secondPips += chipsCount * (referenceCell.index + 1);
                    }
                }
            }

            int firstOut = 0;
            int secondOut = 0;

            foreach (ChipData chipData in game.boardData.chipsData)
            {
                // Chips with cellIndex -1 are off the board.
                if (chipData.cellIndex == -1)
                {
                    if (chipData.chipColor == 0) firstOut++;
                    else secondOut++;
                }
            }

            // Whatever is left of 15 is taken to be on the bar at 25 pips each. Example: color 0
            // with 13 chips on cells and 1 off has 15 - 13 - 1 = 1 on the bar, adding 25.
            int firstChipsOnBar = 15 - firstChips - firstOut;
            int secondChipsOnBar = 15 - secondChips - secondOut;

            firstPips += firstChipsOnBar * 25;
            secondPips += secondChipsOnBar * 25;

            bool localPlayerIsSecond = LocalPlayerInGame && !LocalPlayerInitiator;
            // The pip display receives the local seat so it can place each number on the right
            // side.
            uiController.boardsController.SetPlayerPips(firstPips, secondPips, localPlayerIsSecond, LocalPlayerInitiator, LocalPlayerInGame);
        }

        void UpdateMoveTimer()
        {
            // Time bank left for the mover, charged only for time past moveEndTime. Example: bank
            // 60,000 ms, moveEndTime 10,000 and estimated server time 10,500 give 59,500.
            Participant movingParticipant = game.GetMovingPlayer();
            long bank = movingParticipant.gameTimeBank;
            long currentTime = CurrentMillis.Millis - serverTimeDiff;

            if (currentTime > movingParticipant.moveEndTime) //overtime
            {
                bank -= (currentTime - movingParticipant.moveEndTime);
            }

            ShowMoveTimer(movingParticipant.moveEndTime, bank);
        }

        void ShowMoveTimer(long moveEndTime, long timeBankLeft)
        {
            var currentTime = CurrentMillis.Millis - serverTimeDiff;
            var firstPlayerAtBottom = LocalPlayerInitiator || !LocalPlayerInGame;
            // The first player sits at the bottom for the initiator and for spectators, and at the
            // top for the joiner. The matching "New" timer object follows whichever one is chosen.
            var timerGameObject = game.firstPlayerIsMoving ? firstPlayerAtBottom ? uiController.bottomTimerGameObject : uiController.topTimerGameObject : firstPlayerAtBottom ? uiController.topTimerGameObject : uiController.bottomTimerGameObject;
            var timerGameObjectNew = timerGameObject == uiController.topTimerGameObject ? uiController.topTimerGameObjectNew : uiController.bottomTimerGameObjectNew;

            // The time-bank button appears in money games only, once per turn (timeBankUsed is
            // reset when the mover changes), and only for the local mover with banks left.
            if (game.tournamentData.tournamentId == 0 && !timeBankUsed && LocalPlayerInGame && LocalPlayerIsMoving && UserDataManager.Instance.TimeBanksCount > 0)
            {
                uiController.ShowTimeBank();
            }

            float timeLeft = 0;
            float maxTime = 0;
            float timeNormalized = 0;
            bool overTime = false;

            // Before moveEndTime the normal clock runs over moveTime; after it, the time bank runs
            // over gameTimeBank. timeNormalized is a Time.time start point pushed back by the time
            // already spent: moveTime 30,000 ms with 12 s left gives Time.time - 18.
            if (moveEndTime <= currentTime)
            {
                timeLeft = timeBankLeft / 1000f;
                overTime = true;
                timeNormalized = Time.time - ((game.gameTimeBank / 1000f) - timeLeft);
                maxTime = game.gameTimeBank / 1000f;
            }
            else
            {
                timeLeft = (moveEndTime - currentTime) / 1000f;
                timeNormalized = Time.time - ((game.moveTime / 1000f) - timeLeft);
                maxTime = game.moveTime / 1000f;
            }

            // With nothing left (for example an exhausted bank) the timer is hidden.
            // UpdateMoveTimer is handed to both timers as their callback.
            if (timeLeft > 0)
            {
                uiController.moveTimer.StartTimer(timerGameObject, timeNormalized, maxTime, UpdateMoveTimer, LocalPlayerInGame && LocalPlayerIsMoving, overTime);
                uiController.moveTimerNew.StartTimer(timerGameObjectNew, timeNormalized, maxTime, UpdateMoveTimer, LocalPlayerInGame && LocalPlayerIsMoving, overTime);
            }
            else
            {
                HideMoveTimer();
            }
        }

        void Update()
        {
            // Pings every 2 seconds of frame time while connected. Time spent disconnected does
            // not add to pingTimer.
            if (!AMQPConnectionManager.Instance.IsConnected)
            {
                return;
            }

            pingTimer += Time.deltaTime;
            if (pingTimer >= 2f)
            {
                pingTimer = 0;
                SendGameMessage(AMQPMessagesCodes.PING, "");
            }
        }

        void SetPlayerConfirmationUI()
        {
            // The initiator sees the joiner's profile, balance and currency type to accept or
            // reject. The joiner sees a waiting popup. Anyone else sees neither.
            Participant initiator = game.GetInitiatorParticipant();
            Participant joiner = game.GetJoinParticipant();

            if (initiator.user_id == UserDataManager.Instance.id)
            {
                uiController.ShowRemotePlayerConfirmationPopup(joiner.user_id, joiner.avatar, joiner.nickname, joiner.balance.Amount(), game.currency == GameCurrencyCode.DIAMONDS, Time.time);
            }
            else if (joiner.user_id == UserDataManager.Instance.id)
            {
                uiController.ShowRemotePlayerConfirmationWaitingPopup();
            }
        }

        public override void GameOver()
        {
            LeaveGame();
        }

        protected override void LeaveGame()
        {
            // Empties both saved ids rather than deleting them, then loads the menu.
            PlayerPrefs.SetString(LAST_SHORT_BACKGAMMON_GAME_ID_KEY, "");
            PlayerPrefs.SetString(LAST_SHORT_BACKGAMMON_SPECTATOR_GAME_ID_KEY, "");
            ExitToMenu();
        }

        public void ExitToMenu()
        {
            SceneManager.LoadScene("menu");
        }

        public override void ShowRngSlider(float delay, int genIndex)
        {
            Debug.Log("ShowRNGSlider. Index: " + genIndex + " delay = " + delay);

            // Requests at or below the last sent RNG index are ignored. A newer request cancels
            // any pending AutoRandom and slider display, so only the latest scheduled roll input
            // appears after the delay.
            uiController.confirmDialog.gameObject.SetActive(false); //Always close dialog

            if (genIndex > BackgammonRngController.LastSendedHashRngIndex)
            {
                rngController.GenIndex = genIndex;
                CancelInvoke(nameof(AutoRandom));
                CancelInvoke(nameof(_ShowRngSlider));
                Invoke(nameof(_ShowRngSlider), delay);
            }
            else
            {
                Logger.Log("Already sended", gameId);
            }
        }

        void _ShowRngSlider()
        {
            // Spectators get no roll input.
            if (!LocalPlayerInGame)
                return;

            if (game.gameState == "FirstMoveDiceGeneration")
            {
                uiController.tWelcomeWindow.Hide();
            }

            // The local mover may double during DiceGeneration only when maxRateFactor is above 1
            // and the cube can still grow. The cube must also be unturned, or last turned by the
            // other seat or automatically, and the doubling toggle must be off.
            bool lastDoubleUsedByOpponentPlayer = (LocalPlayerInitiator && !game.autoDoubleWasUsed && !game.lastDoubleByFirstPlayer)
                                           || (!LocalPlayerInitiator && !game.autoDoubleWasUsed && game.lastDoubleByFirstPlayer) || game.autoDoubleWasUsed;

            bool doublingAvailable = LocalPlayerIsMoving && game.maxRateFactor > 1 && game.gameState == "DiceGeneration" &&
                                                       (game.rateFactor < game.maxRateFactor) && (game.rateFactor == 1 || lastDoubleUsedByOpponentPlayer) && !uiController.IsDoublingToggleOn;
            // In a match, doubling is blocked when the local player needs exactly one point:
            // maxPoints 5 with winPoints 4 gives 5 - 4 = 1.
            if (doublingAvailable && game.matchData != null && game.matchData.maxPoints != 0)
            {
                Participant localParticipant = game.GetLocalParticipant();
                doublingAvailable = !(game.matchData.maxPoints - localParticipant.winPoints == 1);
            }
            if (doublingAvailable)
            {
                // The double button is offered for 2 seconds. The auto roll below waits the same 2
                // seconds, so the player can double before the dice are rolled.
                uiController.doublingButtonTimer.StartTimer(2f, Time.time, () =>
                {
                    uiController.doublingButtonTimer.GetComponentInChildren<UnityEngine.UI.Text>().text = LocalizationManager.LangDictionary["ToDouble"];
                });
                uiController.doublingButtonTimerNew.StartTimer(2f, Time.time, () =>
                {
                    uiController.doublingButtonTimerNew.GetComponentInChildren<UnityEngine.UI.Text>().text = LocalizationManager.LangDictionary["ToDouble"];
                });
                uiController.doubleButtonTimerFillamount.StartTimer(2f);
            }
            uiController.SetDoubleButtonInteractable(doublingAvailable);

            // Auto roll is immediate when doubling is not possible. Otherwise the manual input is
            // the number field (5 s) when the user has it and has it enabled, or the slider (3 s).
            // Both report through RngValueSelected and expire into RndTimerExpire.
            if (ApplicationSettings.GetAutoRandomOption())
            {
                if (doublingAvailable)
                {
                    CancelInvoke(nameof(AutoRandom));
                    Invoke(nameof(AutoRandom), 2f);
                }
                else
                {
                    AutoRandom();
                }
            }
            else
            {
                float rngTimerTime;
                showRngInput = UserDataManager.Instance.rngInputAvailable && ApplicationSettings.GetRngInputOption();
                rngTimerTime = showRngInput ? 5f : 3f;

                if (showRngInput)
                {
                    randomSlider.gameObject.SetActive(false);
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

                // The local player's roll: its seat is at the bottom.
                uiController.rngTimer.StartTimer(uiController.bottomTimerGameObject, Time.time, rngTimerTime, RndTimerExpire);
                uiController.rngTimerNew.StartTimer(uiController.bottomTimerGameObjectNew, Time.time, rngTimerTime, RndTimerExpire);
            }
        }

        public bool PlayerHasAvailableMoves(out List<int> availableDice)
        {
            // Returns whether the mover can play and fills availableDice with the distinct die
            // values used by any step of any legal sequence. Spectators get false and an empty
            // list. Depending on settings, the mover also gets highlights and a mandatory move or
            // auto discard scheduled 0.5 s later.
            availableDice = new List<int>();

            if (!LocalPlayerInGame)
                return false;

            // Per-cell move lists are cleared so nothing from an earlier snapshot survives.
            // SelectChip's highlight and DiceAvailableAfterAnyMove read these lists later.
            foreach (CellData cellData in game.boardData.cellsData)
            {
                cellData.availableMoves.Clear();
            }

            List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);

            // With chips on the bar, only bar entries count; the result is true when at least one
            // exists. A single distinct entry value with the mandatory option on schedules
            // MandatoryBarMove.
            if (ShortBackgammonRules.HasChipsOnBar(game.boardData, game.firstPlayerIsMoving))
            {
                List<ChipMove> chipMoves = ShortBackgammonRules.GetDropChipFromBarMoves(game.boardData, diceNumbers, game.firstPlayerIsMoving);

                if (chipMoves.Count > 0)
                {
                    if (LocalPlayerIsMoving)
                    {
                        if (game.firstPlayerIsMoving)
                            board.firstPlayerBarView.MoveAvailable = true;
                        else
                            board.secondPlayerBarView.MoveAvailable = true;
                    }

                    foreach (var chipMove in chipMoves)
                    {
                        if (!availableDice.Contains(chipMove.diceNumber))
                        {
                            availableDice.Add(chipMove.diceNumber);
                        }
                    }

                    if (availableDice.Count == 1 && ApplicationSettings.GetMandatoryMoveOption())
                    {
                        Invoke(nameof(MandatoryBarMove), 0.5f);
                    }

                    return true;
                }

                return false;
            }
            else
            {
                bool hasAvailableMoves = false;

                bool canRealizeAllDiceFromOneCell = ShortBackgammonRules.CanRealizeAllDiceFromOneCell(game.boardData, diceNumbers, game.firstPlayerIsMoving);

                // Only cells whose top chip belongs to the mover are searched. Dice values are
                // collected from every returned sequence, even when StartFindAvailableMoves
                // returns false.
                foreach (CellData cellData in game.boardData.cellsData)
                {
                    int movingPlayerChipColor = game.firstPlayerIsMoving ? 0 : 1;
                    if (!cellData.IsEmpty && game.boardData.chipsData[cellData.LastChipIndex].chipColor == movingPlayerChipColor)
                    {
                        List<List<ChipMove>> chipMoves;
                        if (ShortBackgammonRules.StartFindAvailableMoves(game.boardData, diceNumbers, game.firstPlayerIsMoving, cellData.index, out chipMoves, canRealizeAllDiceFromOneCell))
                        {
                            hasAvailableMoves = true;
                        }

                        foreach (List<ChipMove> moves in chipMoves)
                        {
                            foreach (ChipMove move in moves)
                            {
                                if (!availableDice.Contains(move.diceNumber))
                                {
                                    availableDice.Add(move.diceNumber);
                                }
                            }
                        }
                    }
                }

                // Highlights and automation apply only during PlayerMove. A scheduled mandatory
                // move returns early and replaces the auto discard.
                if (LocalPlayerIsMoving && game.gameState == "PlayerMove")
                {
                    board.AvailableMovesHighlight(game.boardData.cellsData);

                    if (hasAvailableMoves)
                    {
                        if (ApplicationSettings.GetMandatoryMoveOption())
                        {
                            List<ChipMove> chipMove = GetMandatoryMove(game.boardData.cellsData, diceNumbers);
                            if (chipMove != null)
                            {
                                Invoke(nameof(MandatoryMove), 0.5f);
                                return hasAvailableMoves;
                            }
                        }

                        if (ApplicationSettings.GetAutoRemoveChipsOption())
                            Invoke(nameof(StartAutoDiscard), 0.5f);
                    }
                }

                return hasAvailableMoves;
            }
        }

        bool DiceAvailableAfterAnyMove(ShortBackgammonBoardData boardData, List<DiceNumber> diceNumbers, int availableDice)
        {
            // Answers whether some opening move leads to a position where a die value other than
            // availableDice can be played. Each candidate sequence is replayed on its own board
            // and dice copies, and after every step any follow-up move with a different value
            // returns true. Example: a 6-1 roll with only 6 playable returns true if, after some
            // 6, a 1 becomes playable.
            List<List<List<ChipMove>>> moves = new List<List<List<ChipMove>>>();
            if (ShortBackgammonRules.HasChipsOnBar(boardData, game.firstPlayerIsMoving))
            {
                List<ChipMove> chipMoves = ShortBackgammonRules.GetDropChipFromBarMoves(boardData, diceNumbers, game.firstPlayerIsMoving);
                if (chipMoves.Count > 0)
                {
                    foreach (var move in chipMoves)
                    {
                        moves.Add(new List<List<ChipMove>> { new List<ChipMove> { move } });
                    }
                }
            }
            else
            {
                // Outside the bar case, the candidates come from the availableMoves lists on the
                // board passed in.
                foreach (CellData cellData in boardData.cellsData)
                {
                    if (cellData.availableMoves.Count > 0)
                    {
                        moves.Add(cellData.availableMoves);
                    }
                }
            }

            foreach (List<List<ChipMove>> cell in moves)
            {
                foreach (List<ChipMove> chipMoves in cell)
                {
                    var boardCopy = boardData.Copy();
                    List<DiceNumber> diceNumbersCopy = new List<DiceNumber>(diceNumbers);

                    foreach (ChipMove chipMove in chipMoves)
                    {
                        int chipIndex;
                        // startCell -2 marks a bar entry. The chip is then taken from the top of
                        // the mover's bar view; otherwise it is the start cell's last chip on the
                        // copy.
                        if (chipMove.startCell == -2)
                        {
                            var chips = game.firstPlayerIsMoving ? board.firstPlayerBarView.Chips : board.secondPlayerBarView.Chips;

                            chipIndex = chips[chips.Count - 1].index;
                        }
                        else
                        {
                            chipIndex = boardCopy.cellsData[chipMove.startCell].chips[boardCopy.cellsData[chipMove.startCell].chips.Count - 1];
                        }

                        boardCopy.MoveChipToCell(chipIndex, chipMove.endCell);

                        // One die of the used value is removed per step, so a double keeps its
                        // remaining copies.
                        DiceNumber usedNumber = diceNumbersCopy.Find(number => number.Value == chipMove.diceNumber);
                        diceNumbersCopy.Remove(usedNumber);

                        if (ShortBackgammonRules.HasChipsOnBar(boardCopy, game.firstPlayerIsMoving))
                        {
                            List<ChipMove> barMoves = ShortBackgammonRules.GetDropChipFromBarMoves(boardCopy, diceNumbersCopy, game.firstPlayerIsMoving);
                            if (barMoves.Count > 0)
                            {
                                foreach (var barMove in barMoves)
                                {
                                    if (barMove.diceNumber != availableDice)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            bool canRealizeAll = ShortBackgammonRules.CanRealizeAllDiceFromOneCell(boardCopy, diceNumbersCopy, game.firstPlayerIsMoving);

                            foreach (CellData cellData in boardCopy.cellsData)
                            {
                                int movingPlayerChipColor = game.firstPlayerIsMoving ? 0 : 1;
                                if (!cellData.IsEmpty && boardCopy.chipsData[cellData.LastChipIndex].chipColor == movingPlayerChipColor)
                                {
                                    List<List<ChipMove>> chipMovesList;
                                    if (ShortBackgammonRules.StartFindAvailableMoves(boardCopy, diceNumbersCopy, game.firstPlayerIsMoving, cellData.index, out chipMovesList, canRealizeAll))
                                    {
                                        foreach (List<ChipMove> nextMoves in chipMovesList)
                                        {
                                            foreach (ChipMove move in nextMoves)
                                            {
                                                if (move.diceNumber != availableDice)
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        void MandatoryMove()
        {
            // Runs after the 0.5 s delay and recomputes from the snapshot current at that moment
            // before moving.
            List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);

            List<ChipMove> move = GetMandatoryMove(game.boardData.cellsData, diceNumbers);

            if (move != null)
            {
                Move(move, game.boardData.cellsData);
            }
        }

        void MandatoryBarMove()
        {
            // Recomputes the bar entries when the delay fires. It sends only if exactly one
            // distinct die value can enter, using the first entry move and the top chip of the bar
            // view.
            List<int> diceNumbers = new List<int>();

            List<DiceNumber> globalDiceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);

            if (ShortBackgammonRules.HasChipsOnBar(game.boardData, game.firstPlayerIsMoving))
            {
                List<ChipMove> chipMoves = ShortBackgammonRules.GetDropChipFromBarMoves(game.boardData, globalDiceNumbers, game.firstPlayerIsMoving);

                if (chipMoves.Count > 0)
                {
                    if (LocalPlayerIsMoving)
                    {
                        if (game.firstPlayerIsMoving)
                            board.firstPlayerBarView.MoveAvailable = true;
                        else
                            board.secondPlayerBarView.MoveAvailable = true;
                    }

                    foreach (var chipMove in chipMoves)
                    {
                        if (!diceNumbers.Contains(chipMove.diceNumber))
                        {
                            diceNumbers.Add(chipMove.diceNumber);
                        }
                    }

                    if (diceNumbers.Count == 1)
                    {
                        var chips = game.firstPlayerIsMoving ? board.firstPlayerBarView.Chips : board.secondPlayerBarView.Chips;
                        BarMove(chipMoves[0], chips[chips.Count - 1].index);
                    }
                }
            }
        }

        void BarMove(ChipMove chipMove, int chipIndex)
        {
            // Sends the chip index and target cell straight to the game queue; the board is not
            // changed locally.
            string req = JsonUtility.ToJson(new ChipMoveRequestData()
            {
                action_id = AMQPMessagesCodes.CHIP_MOVE_REQUEST,
                game_id = gameId,
                currency = GameUtil.GetLastGameCurrency(),
                user_hash = UserInfo.UserHash,
                chipIndex = chipIndex,
                toCellIndex = chipMove.endCell,
            });
            AMQPConnectionManager.Instance.Publish(IncomingQueue, req);
        }

        void StartAutoDiscard()
        {
            // Discards at most one chip per snapshot, because only UpdateGameState clears this
            // flag. Once all the mover's chips are home, the chip colour is chosen from
            // LocalPlayerInitiator (White for the initiator). The first matching chip in
            // board.AllChips order whose cell can discard has its cell's top chip discarded.
            if (!autoDiscardInProccess)
            {
                if (game.boardData.AllChipsInHouse(game.firstPlayerIsMoving))
                {
                    bool initiator = LocalPlayerInitiator;
                    List<DiceNumber> diceNumbers = GameUtil.GetDiceNumbers(game.diceNumbers);
                    bool canRealizeAllDiceFromOneCell = ShortBackgammonRules.CanRealizeAllDiceFromOneCell(game.boardData, diceNumbers, initiator);

                    ChipColor movingPlayerChipColor = initiator ? ChipColor.White : ChipColor.Black;

                    foreach (ChipView chip in Array.FindAll(board.AllChips, x => x.CurrentChipColor == movingPlayerChipColor && x.Cell != null))
                    {
                        List<ChipMove> chipMoves = new List<ChipMove>();
                        if (ShortBackgammonRules.ChipFromCellBeDiscarded(game.boardData, chip.Cell.Index, diceNumbers, initiator, out chipMoves, canRealizeAllDiceFromOneCell))
                        {
                            autoDiscardInProccess = true;
                            selectedChip = chip.Cell.LastChip();
                            DiscardChip();
                            break;
                        }
                    }
                }
            }
        }

        public override void SelectChip(ChipView chip)
        {
            // Drag start: previous selection and highlights are cleared first. A bar chip
            // (cellIndex -2) highlights its entry cells, and a board chip highlights from its
            // cell's precomputed availableMoves.
            ResetChipSelection();
            board.ResetCellsHighlight();
            selectedChip = chip;
            selectedChip.Selected = true;
            List<List<ChipMove>> movesList = new List<List<ChipMove>>();

            List<DiceNumber> numbers = GameUtil.GetDiceNumbers(game.diceNumbers);

            if (game.boardData.chipsData[chip.index].cellIndex == -2)
            {
                List<ChipMove> chipMoves = ShortBackgammonRules.GetDropChipFromBarMoves(game.boardData, numbers, game.firstPlayerIsMoving);

                if (chipMoves.Count > 0)
                {
                    movesList.Add(chipMoves);
                    HighlightCellAvailableForChips(chipMoves);
                }
            }
            else
            {
                CellData cell = game.boardData.cellsData[game.boardData.chipsData[selectedChip.index].cellIndex];
                HighlightCellAvailableForChips(cell);
            }

            chipMoveController.StartChipMoving(selectedChip);
        }

        public override void OneTouchChipMove(ChipView chip)
        {
            ResetChipSelection();
            board.ResetCellsHighlight();
            // Tap play acts on the top chip of the tapped cell and refuses with a sound if that
            // cell has no move.
            selectedChip = chip.Cell.LastChip();

            if (!selectedChip.Cell.MoveAvailable)
            {
                UnityEngine.Object.FindObjectOfType<SoundSheduler>().PlayOneShotSound("wrongChip");
                return;
            }

            List<List<ChipMove>> movesList = new List<List<ChipMove>>();

            List<DiceNumber> numbers = GameUtil.GetDiceNumbers(game.diceNumbers);

            if (game.boardData.chipsData[selectedChip.index].cellIndex == -2)
            {
                List<ChipMove> chipMoves = ShortBackgammonRules.GetDropChipFromBarMoves(game.boardData, numbers, game.firstPlayerIsMoving);

                foreach (var move in chipMoves)
                {
                    movesList.Add(new List<ChipMove> { move });
                }
            }
            else
            {
                bool canRealizeAllDiceFromOneCell = ShortBackgammonRules.CanRealizeAllDiceFromOneCell(game.boardData, numbers, game.firstPlayerIsMoving);

                ShortBackgammonRules.StartFindAvailableMoves(game.boardData, numbers, game.firstPlayerIsMoving, selectedChip.Cell.Index, out movesList, canRealizeAllDiceFromOneCell);
            }

            // Among the first steps of all sequences, picks the highest die and keeps the earliest
            // on a tie: first steps using 3, 5 and 5 pick the first 5. A target of -1 discards;
            // otherwise the move goes through OnCellClick on the target cell.
            if (movesList.Count > 0)
            {
                ChipMove chipMove = movesList[0][0];
                foreach (List<ChipMove> moves in movesList)
                {
                    ChipMove move = moves[0];
                    if (move.diceNumber > chipMove.diceNumber)
                    {
                        chipMove = move;
                    }
                }

                if (chipMove.endCell == -1)
                {
                    DiscardChip();
                }
                else
                {
                    OnCellClick(board.AllCells[chipMove.endCell]);
                }
            }
        }

        void HighlightCellAvailableForChips(List<ChipMove> chipMoves)
        {
            // Target -1 lights the mover's discard area and the matching top or bottom "New" area.
            // Any other value lights that board cell.
            foreach (ChipMove chipMove in chipMoves)
            {
                if (chipMove.endCell == -1)
                {
                    if (game.firstPlayerIsMoving)
                    {
                        board.player1DiscardedChips.Highlight = true;
                        if (board.player1DiscardedChips == board.topDiscardChips)
                            board.topDiscardChipsNew.Highlight = true;
                        else
                            board.bottomDiscardChipsNew.Highlight = true;
                    }
                    else
                    {
                        board.player2DiscardedChips.Highlight = true;
                        if (board.player2DiscardedChips == board.topDiscardChips)
                            board.topDiscardChipsNew.Highlight = true;
                        else
                            board.bottomDiscardChipsNew.Highlight = true;
                    }
                }
                else
                {
                    board.AllCells[chipMove.endCell].Highlighted = true;
                }
            }
        }

        void HighlightCellAvailableForChips(CellData cell)
        {
            // Same marking over every step of every sequence stored on the cell, so intermediate
            // landing cells light up too.
            foreach (List<ChipMove> chipMoves in cell.availableMoves)
            {
                foreach (ChipMove chipMove in chipMoves)
                {
                    if (chipMove.endCell == -1)
                    {
                        if (game.firstPlayerIsMoving)
                        {
                            board.player1DiscardedChips.Highlight = true;
                            if (board.player1DiscardedChips == board.topDiscardChips)
                                board.topDiscardChipsNew.Highlight = true;
                            else
                                board.bottomDiscardChipsNew.Highlight = true;
                        }
                        else
                        {
                            board.player2DiscardedChips.Highlight = true;
                            if (board.player2DiscardedChips == board.topDiscardChips)
                                board.topDiscardChipsNew.Highlight = true;
                            else
                                board.bottomDiscardChipsNew.Highlight = true;
                        }
                    }
                    else
                    {
                        board.AllCells[chipMove.endCell].Highlighted = true;
                    }
                }
            }
        }

        public override void CheckOpponentConnection()
        {
            // A game that is no longer active counts as connected, which clears any disconnect
            // timer. On reconnect the move timer is restored during PlayerMove. While the opponent
            // is away, every snapshot restarts the disconnect timer for their seat.
            bool opponentIsConnected = OpponentConnected(game) || game.status != GameStatus.Active;

            if (opponentWasDisconnected && opponentIsConnected) //Opponent connected
            {
                opponentWasDisconnected = false;
                uiController.HidePlayerDisconnectedTimer();

                if (game.gameState == "PlayerMove")
                {
                    UpdateMoveTimer();
                }
            }
            else if (!opponentIsConnected) //Opponent disconnected
            {
                opponentWasDisconnected = true;

                Participant participant = LocalPlayerInitiator ? game.GetJoinParticipant() : game.GetInitiatorParticipant();

                ShowPlayerDisconnectTimer(participant);
            }
        }

        public override void CheckGamersConnection()
        {
            //This methods called when spectator.
            //Spectator can see this timer, when bouth gamers disconnected, or one of them disconnected

            if (game.status != GameStatus.Active) return; //ignore if game ended

            List<Participant> gamers = game.GetGamers();
            Participant disconnectedParticipant = null;

            bool bothDisconnected = false;
            // bothDisconnected turns true at the second disconnected gamer;
            // disconnectedParticipant ends as the last one found.
            foreach (var participant in gamers)
            {
                if (!participant.connected)
                {
                    if (disconnectedParticipant != null) bothDisconnected = true;
                    disconnectedParticipant = participant;
                }
            }

            if (bothDisconnected) //Show popup with two timers
            {
                opponentWasDisconnected = false; //hidding "single timer disconnect" message

                // The two-timer popup opens once per period in which both gamers are away. The
                // flag blocks repeats until a gamer returns.
                if (!bothPlayersWasDisconnected && disconnectedParticipant != null)
                {
                    bothPlayersWasDisconnected = true;

                    bool initiatorMove = game.gameState == "PlayerMove" && game.firstPlayerIsMoving;
                    bool joinMove = game.gameState == "PlayerMove" && !game.firstPlayerIsMoving;
                    uiController.HidePlayerDisconnectedTimer();
                    uiController.bothPlayersDisconnectedPopup.ShowDialog(game.GetInitiatorParticipant(), game.GetJoinParticipant(), game.gameTimeBank / 1000f, initiatorMove, joinMove);
                }
            }
            else
            {
                if (bothPlayersWasDisconnected)
                {
                    bothPlayersWasDisconnected = false;

                    uiController.HidePlayerDisconnectedTimer();
                }

                // If everyone is back, the single timer stops and the move timer is restored. If
                // one gamer is still away, the single timer restarts for them.
                if (opponentWasDisconnected && disconnectedParticipant == null) //stop timer
                {
                    opponentWasDisconnected = false;

                    uiController.HidePlayerDisconnectedTimer();

                    if (game.gameState == "PlayerMove")
                    {
                        UpdateMoveTimer();
                    }
                }
                else if (disconnectedParticipant != null) //Start timer
                {
                    opponentWasDisconnected = true;
                    ShowPlayerDisconnectTimer(disconnectedParticipant);
                }
            }
        }

        public void ShowPlayerDisconnectTimer(Participant participant)
        {
            // Seconds of bank left for the absent participant, using server times. The zero clamp
            // comes before the adjustments below.
            float timeLeft = participant.gameTimeBank / 1000f;
            if (timeLeft < 0) timeLeft = 0;

            bool movingPlayerDisconnected = game.gameState == "PlayerMove" && participant.gamer && ((participant.initiator && game.firstPlayerIsMoving) || (!participant.initiator && !game.firstPlayerIsMoving));

            // For the mover, the gap between disconnect and moveEndTime adjusts the bank. With a
            // 60 s bank, disconnect at 5,000 and moveEndTime 20,000, the result is 75 s; a
            // disconnect after moveEndTime subtracts the gap instead.
            if (movingPlayerDisconnected)
            {
                //Filter movingParticipant's timebank

                if (participant.moveEndTime > participant.disconnectTime)
                {
                    long diff = participant.moveEndTime - participant.disconnectTime;
                    timeLeft += diff / 1000f;
                }
                else
                {
                    long diff = participant.disconnectTime - participant.moveEndTime;
                    timeLeft -= diff / 1000f;
                }
            }
            else
            {
                // For anyone else, the time since disconnect on the server-estimated clock is
                // subtracted: a 60 s bank and a disconnect 10 s ago give 50 s.
                long timeDiff = CurrentMillis.Millis - serverTimeDiff - participant.disconnectTime;
                timeLeft -= timeDiff / 1000f;
            }

            uiController.StartPlayerDisconnectedTimer(participant, timeLeft, Time.time, participant.nickname, LocalPlayerInGame, -1, game.gameTimeBank / 1000f);
        }

        public override void LocalPlayerDisconnected()
        {
            // Acts only in an active game. The next accepted snapshot sees the flag and calls
            // LocalPlayerConnected.
            if (game.status != GameStatus.Active) return;

            Logger.Log("Local player disconnected", gameId);

            localPlayerDisconnected = true;

            HideMoveTimer();
            uiController.HidePlayerDisconnectedTimer();
        }

        bool OpponentConnected(ShortBackgammonGame game)
        {
            // The first gamer that is not the local user decides. With none found, the opponent
            // counts as connected; for a spectator this is just the first gamer's status.
            foreach (Participant participant in game.participants)
            {
                if (participant.gamer && participant.user_id != UserDataManager.Instance.id)
                {
                    return participant.connected;
                }
            }
            return true;
        }

        void DoubleButtonAction()
        {
            // Works only for players in an active game. It disables the button and closes the roll
            // input and timers so no roll fires during the decision. The dialog shows the stake
            // after doubling (money) or the points at stake (match); confirming calls
            // DoubleRateRequest.
            if (!LocalPlayerInGame) return;
            if (game.status != GameStatus.Active) return;

            uiController.SetDoubleButtonInteractable(false);
            StopAutoRandom();
            uiController.rngTimer.gameObject.SetActive(false);
            uiController.rngTimerNew.gameObject.SetActive(false);
            uiController.rndSlider.transform.parent.gameObject.SetActive(false);

            float prevRate = game.startRate * game.rateFactor;
            bool isMatch = game.matchData.maxPoints != 0;
            float callAmount = isMatch ? game.rateFactor * 2 : game.startRate * (game.rateFactor * 2);

            uiController.ShowDoublingDialog(LocalizationManager.LangDictionary["Doubling"],
                LocalizationManager.LangDictionary["Different.ActivateDoubling"] + "\n" +
                (game.matchData.maxPoints == 0 ? LocalizationManager.LangDictionary["Different.BetAfterDoubling"] + ": " + (prevRate * 2) : ""),
                callAmount, DoubleRateRequest, DoublingCancel, 20f, isMatch);
        }

        public void DoubleRateRequest()
        {
            SendGameMessage(AMQPMessagesCodes.REQUEST_DOUBLE, "");
        }

        public void DoubleRateConfirm()
        {
            SendGameMessage(AMQPMessagesCodes.CONFIRM_DOUBLE, "");
        }

        public void DoubleRateDecline()
        {
            SendGameMessage(AMQPMessagesCodes.DECLINE_DOUBLE, "");
        }

        public void RedoubleRequest()
        {
            // Beaver callback handed to the accept dialog in UpdateGameState.
            SendGameMessage(AMQPMessagesCodes.REQUEST_REDOUBLE, "");
        }

        public override void TimeBankUsed(bool firstPlayer, int timeBankLeft)
        {
            // The bank count is synced only for the local seat. The sound plays only if a
            // SoundSheduler exists, and the animation runs for every viewer.
            if ((firstPlayer && LocalPlayerInitiator) || (!firstPlayer && !LocalPlayerInitiator))
            {
                UserDataManager.Instance.TimeBanksCount = timeBankLeft;
            }

            SoundSheduler soundSheduler = UnityEngine.Object.FindObjectOfType<SoundSheduler>();
            if (soundSheduler != null)
            {
                soundSheduler.PlayOneShotSound("timer-begin");
            }

            uiController.AnimateTimeBank(LocalPlayerInGame, LocalPlayerIsMoving, game.firstPlayerIsMoving);
        }

        public override void TimeBankUseError(bool firstPlayer, int timeBankLeft)
        {
            // Same count sync, without sound or animation.
            if ((firstPlayer && LocalPlayerInitiator) || (!firstPlayer && !LocalPlayerInitiator))
            {
                UserDataManager.Instance.TimeBanksCount = timeBankLeft;
            }
        }

        public void RevengeDecline()
        {
            SendGameMessage(AMQPMessagesCodes.REVENGE_DECLINE, "");
        }

        public void RevengeConfirm()
        {
            SendGameMessage(AMQPMessagesCodes.REVENGE_CONFIRM, "");
        }

        public override void StartRevengeGame(long gameId)
        {
            // Players only. Cancels pending roll inputs and resets per-game state (usersInfoSet,
            // RNG checker, RNG index). It stores the new id so Start reads it, then reruns Start,
            // which makes a new salt for the new id and sends PLAYER_IN_GAME.
            if (!LocalPlayerInGame) return;

            CancelInvoke(nameof(AutoRandom));
            CancelInvoke(nameof(_ShowRngSlider));
            uiController.rndSlider.transform.parent.gameObject.SetActive(false);

            usersInfoSet = false;
            uiController.revengeWaitPopup.SetActive(false);
            uiController.playerWinPopup.gameObject.SetActive(false);

            this.gameId = gameId;

            rngChecker.ResetData();

            rngController.GenIndex = 0;

            PlayerPrefs.SetString(LAST_SHORT_BACKGAMMON_GAME_ID_KEY, gameId.ToString());
            PlayerPrefs.Save();

            Start();
        }
    }
}
