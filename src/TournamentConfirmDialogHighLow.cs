/*
 * Same two-button tournament prompt, built on the Popup base class: it uses Show and Hide instead
 * of toggling the GameObject directly, and it makes no spectator check, so every call fills in the
 * texts and opens the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TournamentConfirmDialogHighLow : Popup {
	[SerializeField]
	private Text leftButtonText;
	[SerializeField]
	private Text rightButtonText;
	[SerializeField]
	private Text messageText;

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
		messageText.text = message;
		this.leftButtonText.text = leftButtonText;
		this.rightButtonText.text = rightButtonText;
		this.leftButtonAction = leftButtonAction;
		this.rightButtonAction = rightButtonAction;
		this.inaction = inaction;
		// Show comes last so the texts and callbacks are in place before the popup becomes
		// visible.
		Show ();
	}

	/// <summary>
	/// Hide runs before the callback, so a callback that calls ShowTournamentConfirmDialog again
	/// leaves the popup open.
	/// </summary>
	private void OnLeftButton () {
		Hide ();
		if (leftButtonAction != null) {
			leftButtonAction ();
		}
	}
	private void OnRightButton () {
		Hide ();
		if (rightButtonAction != null) {
			rightButtonAction ();
		}
	}
}
