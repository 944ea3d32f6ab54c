/*
 * Two-choice dialog: ShowDialog stores the one-rate and two-rate callbacks and activates the
 * object, and each button runs its callback and then hides the dialog through Cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GaveUpConfirmDialog : MonoBehaviour {
    private Action confirmOnRateAction;
	private Action confirmTwoRateAction;

	[SerializeField]
	private Button oneRateButton;
    [SerializeField]
    private Button twoRateButton;
	[SerializeField]
	private Button cancelButton;

	private void Start () {
		oneRateButton.onClick.AddListener (OneRate);
        twoRateButton.onClick.AddListener (TwoRate);
		cancelButton.onClick.AddListener (Cancel);	
	}

	/// <summary>
	/// The callback runs before Cancel, so a callback that reopens this dialog through ShowDialog
	/// is hidden again straight away.
	/// </summary>
	private void OneRate () {
		if (confirmOnRateAction != null) {
			confirmOnRateAction ();
		}
		Cancel ();
	}
    private void TwoRate () {
        if (confirmTwoRateAction != null) {
            confirmTwoRateAction ();
        }
        Cancel ();
    }

    public void Cancel () {
        oneRateButton = null;
        twoRateButton = null;
		gameObject.SetActive (false);
	}
	/// <summary>
	/// Replaces both earlier callbacks; either may be null, and its button then only hides the
	/// dialog.
	/// </summary>
	public void ShowDialog (Action onConfirmOneRateAction, Action onConfirmTwoRateAction) {
        confirmOnRateAction = onConfirmOneRateAction;
        confirmTwoRateAction = onConfirmTwoRateAction;
		gameObject.SetActive (true);
	}
}
