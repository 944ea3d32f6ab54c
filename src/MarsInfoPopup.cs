using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Explains mars. Closed with its toggle on, it is not shown again: UIController checks the
/// MarsAfterMovesToggle preference it writes.
/// </summary>
public class MarsInfoPopup : PopupComponent
{
	[SerializeField]
	private Toggle dontShowAgainToggle;
	[SerializeField]
	private Button okButton;

	private void Start()
	{
		okButton.onClick.AddListener(OnOkButton);
	}

	public void ShowDialog()
	{
		Show();
	}

	private void OnOkButton()
	{
		if (dontShowAgainToggle.isOn)
		{
			PlayerPrefs.SetInt("MarsAfterMovesToggle", 1);
		}
		Hide();
	}
}
