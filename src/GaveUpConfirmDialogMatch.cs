/*
 * Dialog offering to end the game or the whole match: ShowDialog stores both callbacks and
 * activates the object, and each button runs its callback and then hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GaveUpConfirmDialogMatch : MonoBehaviour {
	private Action confirmEndGameAction;
	private Action confirmEndMatchAction;

	[SerializeField]
	private Button endGameButton;
	[SerializeField]
	private Button endMatchButton;
	[SerializeField]
	private Button cancelButton;

	private void Start () {
		endGameButton.onClick.AddListener (EndGame);
		endMatchButton.onClick.AddListener (EndMatch);
		cancelButton.onClick.AddListener (Cancel);	
	}

	/// <summary>
	/// Hiding comes after the callback, so reopening this dialog from inside the callback is undone
	/// by Cancel.
	/// </summary>
	private void EndGame () {
		if (confirmEndGameAction != null) {
			confirmEndGameAction ();
		}
		Cancel ();
	}
	private void EndMatch () {
		if (confirmEndMatchAction != null) {
			confirmEndMatchAction ();
		}
		Cancel ();
	}

	private void Cancel () {
		gameObject.SetActive (false);
	}
	/// <summary>
	/// Replaces both earlier callbacks; a null callback leaves its button only closing the dialog.
	/// </summary>
	public void ShowDialog (Action onEndGameAction, Action onEndMatchAction) {
		confirmEndGameAction = onEndGameAction;
		confirmEndMatchAction = onEndMatchAction;
		gameObject.SetActive (true);
	}
}
