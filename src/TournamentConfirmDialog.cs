/*
 * Shows a two-button tournament prompt with its text and callbacks, except when the local player
 * is a spectator at a short or long backgammon table. In that case it starts the tournament timer
 * through TournamentLobbyMessagesHandler and the dialog stays hidden, so neither button callback
 * can run. Each button hides the dialog and then runs its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using ShortBackgammon;
using LongBackgammon;

public class TournamentConfirmDialog : MonoBehaviour {
	[SerializeField]
	private Text leftButtonText;
	[SerializeField]
	private Text rightButtonText;
	[SerializeField]
	private Text messageText;
    [SerializeField]
    private Text timerText;

    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Button rightButton;

	private Action leftButtonAction;
	private Action rightButtonAction;
	private Action inaction;
	private float activeTime;
    private string timeEndingText = "";
	private void Start () {
		leftButton.onClick.AddListener (OnLeftButton);
		rightButton.onClick.AddListener (OnRightButton);
	}

	public void ShowTournamentConfirmDialog (string message,
		string leftButtonText,
		string rightButtonText,
		Action leftButtonAction,
		Action rightButtonAction,
		Action inaction,
        float activeTime,
        string timeEndingText) {
       

        // FindObjectOfType searches the loaded scene; the short-game controller is checked first
        // and the long-game one only if the first check does not return.
        ShortBackgammonGameController sbController = FindObjectOfType<ShortBackgammonGameController> ();
        if (sbController != null && sbController.LocalPlayerIsSpectator) {
            FindObjectOfType <TournamentLobbyMessagesHandler> ().StartTournamentTimerOnGammonDesk ();
            // Returning here skips every assignment below, so texts and callbacks from an earlier
            // call stay in place.
            return;
        }

        LongBackgammonGameController lbController = FindObjectOfType<LongBackgammonGameController> ();
        if (lbController != null && lbController.LocalPlayerIsSpectator) {
            FindObjectOfType <TournamentLobbyMessagesHandler> ().StartTournamentTimerOnGammonDesk ();
            return;
        }

        // Texts and callbacks are set only for a non-spectator, right before the dialog becomes
        // visible.
        messageText.text = message;
		this.leftButtonText.text = leftButtonText;
		this.rightButtonText.text = rightButtonText;
		this.leftButtonAction = leftButtonAction;
		this.rightButtonAction = rightButtonAction;
		this.inaction = inaction;
		gameObject.SetActive (true);
	}

	/// <summary>
	/// Hiding before the callback lets the callback open this dialog again without being undone.
	/// </summary>
	private void OnLeftButton () {
		gameObject.SetActive (false);
		if (leftButtonAction != null) {
			leftButtonAction ();
		}
	}
	private void OnRightButton () {
		gameObject.SetActive (false);
		if (rightButtonAction != null) {
			rightButtonAction ();
		}
	}
}
