/*
 * Routes every board popup request to one of two parallel instances chosen by boardType: element 0
 * of each array serves BoardType.OldBoard and element 1 serves BoardType.WoodenBoard, so arrays
 * read here need at least two entries in that order. Show and SetActive methods do nothing for any
 * other board type, and getters return null. Callers either call a Show method directly or take
 * the right instance from a getter and drive it themselves. ActivateInGameMenu alone ignores
 * boardType and works by index.
 */
using UnityEngine;
using System;

public class GamePopupController : MonoBehaviour {
	/// <summary>
	/// Selects the array slot for every method below at call time; changing it later redirects new
	/// calls but leaves popups already shown on the other board as they are.
	/// </summary>
	public BoardType boardType;

    public PlayerWaitingPopup[] waitingPopups;
	public RemotePlayerConfirmPopup[] remotePlayerConfirmPopups;
	/// <summary>
	/// Plain GameObjects rather than popup components; calling .gameObject on a GameObject returns
	/// the object itself, so the toggle below works as it does for the component arrays.
	/// </summary>
	public GameObject[] remotePlayerConfirmationWaitingPopup;
	/// <summary>
	/// Generic ConfirmDialog instances used by ShowDoublingDialog, separate from the
	/// DoublingConfirmDialog set on the next line.
	/// </summary>
	public ConfirmDialog[] doublingConfirmDialogFrom;
	public DoublingConfirmDialog[] doublingConfirmDialogs;
	public ConnectionLostPopup[] connectionLostPopups;

	public GameObject[] inGameMenus;

	/// <summary>
	/// Status objects for the wooden board's give-up dialog, matched to loseFactor by position:
	/// entry i stands for loseFactor i + 1.
	/// </summary>
	public GameObject[] giveUpPopupStatuses;
	public ConfirmDialog[] giveUpConfirmDialogs;
	public PlayerWinPopup[] playerWinPopups;
	public WinMatcGamePopup[] winMatcGamePopups;
	public GaveUpConfirmDialog[] gaveUpConfirmDialogs;
    public GaveUpConfirmDialogMatch[] gaveUpConfirmDialogMatches;
	public PlayerDisconnectedPopup[] playerDisconnectedPopups;
	public BothPlayersDisconnectedPopup[] bothPlayerDisconnectedPopups;
	public TournamentWelcomeWindow[] tWelcomeWindows;
	public TournamentWinPopup[] tWinPopup;
	public GameObject[] gaveUpWaiting;
	public ConfirmDialog[] confirmDialog;
    public InfoPopup[] infoPopups;
    /// <summary>
    /// A second waiting-popup set, returned by GetWaitingPopup, distinct from waitingPopups, which
    /// ActiveWaitingPopup toggles.
    /// </summary>
    public WaitingPopup[] waitingPopups2;
    public GameObject[] doublingWaitingPopup;
    public GameObject[] revengeWaitingPopup;
	public TournamentConfirmDialog[] tConfirmDialogs;
    public RandomSlider[] randomSliders;
    public BothPlayersDisconnectedPopup[] bothPlayersDisconnectedPopups;
	/// <summary>
	/// Only toggles visibility; the popup's content is left as it was.
	/// </summary>
	public void ActiveWaitingPopup (bool active) {
		switch(boardType) {
			case BoardType.OldBoard:
                waitingPopups[0].gameObject.SetActive (active);
				break;
			case BoardType.WoodenBoard:
                waitingPopups[1].gameObject.SetActive (active);
				break;
		}
	}

	public void ShowRemotePayerConfirmDialog (long userId, string avatarPath, string name, string money, bool diamond, float currentTime) {
		switch(boardType) {
			case BoardType.OldBoard:
				remotePlayerConfirmPopups[0].ShowConfirmDialog (userId, avatarPath, name, money, diamond, currentTime);
				break;
			case BoardType.WoodenBoard:
				remotePlayerConfirmPopups[1].ShowConfirmDialog (userId, avatarPath, name, money, diamond, currentTime);
				break;
		}
	}

	public void SetActiveRemoteConfiemDialog (bool active) {
		switch(boardType) {
			case BoardType.OldBoard:
				remotePlayerConfirmPopups[0].gameObject.SetActive (active);
				break;
			case BoardType.WoodenBoard:
				remotePlayerConfirmPopups[1].gameObject.SetActive (active);
				break;
		}
	}

	public void SetActiveRemoteConfirmWaitingPopup (bool active) {
		switch(boardType) {
			case BoardType.OldBoard:
				remotePlayerConfirmationWaitingPopup[0].gameObject.SetActive (active);
				break;
			case BoardType.WoodenBoard:
				remotePlayerConfirmationWaitingPopup[1].gameObject.SetActive (active);
				break;
		}
	}

	/// <summary>
	/// The old board shows the given message and ignores newRate; the wooden board shows newRate as
	/// text in place of the message and ignores message. For example, newRate 4 reaches the wooden
	/// dialog as "4", and a fractional rate uses the current culture's decimal separator.
	/// </summary>
	public void ShowDoublingDialog (string header, string message, float newRate, Action confirmAction, Action declineAction, float autoDeclineTime) {
		switch (boardType) {
			case BoardType.OldBoard:
                doublingConfirmDialogFrom [0].ShowDialog (header, message, confirmAction, declineAction, autoDeclineTime);
				break;
			case BoardType.WoodenBoard:
                doublingConfirmDialogFrom [1].ShowDialog (header, newRate.ToString (), confirmAction, declineAction, autoDeclineTime);
				break;
		}
    }

    /// <summary>
    /// Same message-versus-rate split as ShowDoublingDialog; autoDeclineDelay is 0 and the redouble
    /// option is off unless passed, and these are forwarded unchanged to the chosen
    /// DoublingConfirmDialog.
    /// </summary>
    public void ShowDoublingConfirmDialog (string header, string message, float newRate, Action onConfirmAction, Action onDeclineAction, float autoDeclineDelay = 0, bool redoubleAvailable = false, Action redoubleAction = null) {
        switch (boardType) {
			case BoardType.OldBoard:
                doublingConfirmDialogs[0].ShowDialog (header, message, onConfirmAction, onDeclineAction, autoDeclineDelay, redoubleAvailable, redoubleAction);
                break;
			case BoardType.WoodenBoard:
                doublingConfirmDialogs[1].ShowDialog (header, newRate.ToString (), onConfirmAction, onDeclineAction, autoDeclineDelay, redoubleAvailable, redoubleAction);
                break;
        }
    }

	public void SetActiveConnectionLostPopup (bool active) {
		switch(boardType) {
			case BoardType.OldBoard:
				connectionLostPopups[0].gameObject.SetActive (active);
				break;
			case BoardType.WoodenBoard:
				connectionLostPopups[1].gameObject.SetActive (active);
				break;
		}
	}

	/// <summary>
	/// Returns the menu for the current board without activating it; ActivateInGameMenu does the
	/// switching.
	/// </summary>
	public GameObject GetInGameMenu () {
		switch(boardType) {
			case BoardType.OldBoard:
				return inGameMenus [0];
			case BoardType.WoodenBoard:
				return inGameMenus [1];
			default:
				return null;
		}
	}
	/// <summary>
	/// Activates inGameMenus[i] and deactivates every other entry regardless of boardType; an index
	/// outside the array, such as -1, hides all menus.
	/// </summary>
	public void ActivateInGameMenu (int i) {
		for (int j = 0; j < inGameMenus.Length; j++) {
			inGameMenus [j].SetActive (i == j);
		}
	}

	/// <summary>
	/// On the wooden board, loseFactor picks which status object is visible before the dialog
	/// opens; the old board ignores it.
	/// </summary>
	public void ShowGiveUpConfirmDialog (string header, string message, int loseFactor, Action confirmAction, Action declineAction = null, float autoDeclineTime = 0) {
		switch (boardType) {
			case BoardType.OldBoard:
				 giveUpConfirmDialogs[0].ShowDialog (header, message, confirmAction, declineAction, autoDeclineTime);
				break;
			case BoardType.WoodenBoard:
                Debug.Log(loseFactor);
                // Example: loseFactor 2 activates only giveUpPopupStatuses[1]; loseFactor 0, or
                // one above the array length, hides every status object.
                for (int i = 0; i < giveUpPopupStatuses.Length; i++) {
					giveUpPopupStatuses [i].SetActive (i + 1 == loseFactor);
				}
				giveUpConfirmDialogs[1].ShowDialog (header, message, confirmAction, declineAction, autoDeclineTime);
				break;
		}
	}

	public PlayerWinPopup GetWinPopup () {
		switch(boardType) {
			case BoardType.OldBoard:
				return playerWinPopups[0];
			case BoardType.WoodenBoard:
				return playerWinPopups[1];
			default:
				return null;
		}
	}
	/// <summary>
	/// Unlike the getters, this opens the chosen dialog directly with the given game.
	/// </summary>
	public void ShowWinMatchGamePopup (string message, string avatar, BackgammonGame game) {
		switch(boardType) {
			case BoardType.OldBoard:
				winMatcGamePopups[0].ShowDialog (message, avatar, game);
				break;
			case BoardType.WoodenBoard:
				winMatcGamePopups[1].ShowDialog (message, avatar, game);
				break;
		}
	}

	public GaveUpConfirmDialog GetGaveUpConfirmDialog () {
		switch(boardType) {
			case BoardType.OldBoard:
				return gaveUpConfirmDialogs[0];
			case BoardType.WoodenBoard:
				return gaveUpConfirmDialogs[1];
			default:
				return null;
		}
	}

    public GaveUpConfirmDialogMatch GetGaveUpConfirmDialogMatch () {
        switch(boardType) {
            case BoardType.OldBoard:
                return gaveUpConfirmDialogMatches[0];
            case BoardType.WoodenBoard:
                return gaveUpConfirmDialogMatches[1];
            default:
                return null;
        }
    }

	/// <summary>
	/// All arguments reach the chosen popup unchanged; fullTimerAmount is 0 unless supplied.
	/// </summary>
	public void ShowPlayerDisconnectedPopup (string playerName, string avatar, long playerId,  float timerCurrentAmount, float currentTime, Action expiredAction, float fullTimerAmount = 0) {
		switch (boardType) {
			case BoardType.OldBoard:
				playerDisconnectedPopups[0].ShowDialog (playerName, avatar, playerId, timerCurrentAmount, currentTime, expiredAction, fullTimerAmount);
				break;
			case BoardType.WoodenBoard:
				playerDisconnectedPopups[1].ShowDialog (playerName, avatar, playerId, timerCurrentAmount, currentTime, expiredAction, fullTimerAmount);
				break;
		}
	}
		
	/// <summary>
	/// Toggles the same object that ShowPlayerDisconnectedPopup fills, without passing it new data.
	/// </summary>
	public void SetActivePlayerDisconnectedTimer (bool value) {
		switch (boardType) {
			case BoardType.OldBoard:
				playerDisconnectedPopups[0].gameObject.SetActive (value);
				break;
			case BoardType.WoodenBoard:
				playerDisconnectedPopups[1].gameObject.SetActive (value);
				break;
		}
	}
	/// <summary>
	/// The two boards keep their expiry callback on different timer members,
	/// timerOld.TimerHasExpired and timerNew.expiredAction, so callers need not know which timer
	/// the active board uses.
	/// </summary>
	public void SetTimerHasExpiredPlayerDisconnectedTimer (Action action) {
		switch (boardType) {
			case BoardType.OldBoard:
				playerDisconnectedPopups[0].timerOld.TimerHasExpired = action;
				break;
			case BoardType.WoodenBoard:
				playerDisconnectedPopups[1].timerNew.expiredAction = action;
				break;
		}
	}

	/// <summary>
	/// Reads bothPlayerDisconnectedPopups, the array declared before the tournament windows, not
	/// bothPlayersDisconnectedPopups.
	/// </summary>
	public BothPlayersDisconnectedPopup GetBothPlayerDisconnectedPopup () {
		switch(boardType) {
			case BoardType.OldBoard:
				return bothPlayerDisconnectedPopups[0];
			case BoardType.WoodenBoard:
				return bothPlayerDisconnectedPopups[1];
			default:
				return null;
		}
	}

	public TournamentWelcomeWindow GetTournamentWelcomeWindow () {
		switch(boardType) {
			case BoardType.OldBoard:
				return tWelcomeWindows[0];
			case BoardType.WoodenBoard:
				return tWelcomeWindows[1];
			default:
				return null;
		}
	}

	public TournamentWinPopup GetTournamentWinPopup () {
		switch(boardType) {
			case BoardType.OldBoard:
				return tWinPopup[0];
			case BoardType.WoodenBoard:
				return tWinPopup[1];
			default:
				return null;
		}
	}

	/// <summary>
	/// Returns a plain GameObject that the caller shows or hides itself.
	/// </summary>
	public GameObject GetGaveUpWaiting () {
		switch(boardType) {
			case BoardType.OldBoard:
				return gaveUpWaiting[0];
			case BoardType.WoodenBoard:
				return gaveUpWaiting[1];
			default:
				return null;
		}
	}

	public ConfirmDialog GetConfirmDialog () {
		switch(boardType) {
			case BoardType.OldBoard:
				return confirmDialog[0];
			case BoardType.WoodenBoard:
				return confirmDialog[1];
			default:
				return null;
		}
	}

    public InfoPopup GetInfoPopup () {
        switch(boardType) {
            case BoardType.OldBoard:
                return infoPopups[0];
            case BoardType.WoodenBoard:
                return infoPopups[1];
            default:
                return null;
        }
    }

    public WaitingPopup GetWaitingPopup () {
        switch(boardType) {
            case BoardType.OldBoard:
                return waitingPopups2[0];
            case BoardType.WoodenBoard:
                return waitingPopups2[1];
            default:
                return null;
        }
    }

    public GameObject GetDoublingWaitingPopup () {
        switch(boardType) {
            case BoardType.OldBoard:
                return doublingWaitingPopup[0];
            case BoardType.WoodenBoard:
                return doublingWaitingPopup[1];
            default:
                return null;
        }
    }

    public GameObject GetRevengeWaitingPopup () {
        switch(boardType) {
            case BoardType.OldBoard:
                return revengeWaitingPopup[0];
            case BoardType.WoodenBoard:
                return revengeWaitingPopup[1];
            default:
                return null;
        }
    }

	public TournamentConfirmDialog GetTournamentConfimDialog () {
		switch(boardType) {
			case BoardType.OldBoard:
				return tConfirmDialogs[0];
			case BoardType.WoodenBoard:
				return tConfirmDialogs[1];
			default:
				return null;
		}
	}

	/// <summary>
	/// Forwards every argument unchanged; the chosen dialog can still show nothing when the local
	/// player is a spectator, because TournamentConfirmDialog makes that check itself.
	/// </summary>
	public void ShowTournamentConfirmDialog (string message,
		string leftButtonText,
		string rightButtonText,
		Action leftButtonAction,
		Action rightButtonAction,
		Action inaction,
        float activeTime,
        string timeEndingText) {
		switch(boardType) {
			case BoardType.OldBoard:
				tConfirmDialogs[0].ShowTournamentConfirmDialog (message,
					leftButtonText,
					rightButtonText,
					leftButtonAction,
					rightButtonAction,
					inaction,
					activeTime,
					timeEndingText);
				break;
			case BoardType.WoodenBoard:
				tConfirmDialogs[1].ShowTournamentConfirmDialog (message,
					leftButtonText,
					rightButtonText,
					leftButtonAction,
					rightButtonAction,
					inaction,
					activeTime,
					timeEndingText);
				break;
		}
	}

    /// <summary>
    /// Same slot lookup as the other getters, giving null for any other board type.
    /// </summary>
    public RandomSlider GetRandomSlider () {
        switch(boardType) {
            case BoardType.OldBoard:
                return randomSliders[0];
            case BoardType.WoodenBoard:
                return randomSliders[1];
            default:
                return null;
        }
    }
}
