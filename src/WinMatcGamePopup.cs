using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows who won a game of a match, with the score, until the player closes it.
/// </summary>
public class WinMatcGamePopup : PopupComponent
{
	[SerializeField]
	private Text messageText;
	[SerializeField]
	private AvatarLoader avatarLoader;
	[SerializeField]
	private Button okButton;

	private void Start()
	{
		okButton.onClick.AddListener(Hide);
	}

	/// <summary>
	/// message already holds the winner and the score, and avatar is the winner's.
	/// </summary>
	public void ShowDialog(string message, string avatar, BackgammonGame game)
	{
		messageText.text = message;
		avatarLoader.LoadAvatar(avatar);
		Show();
	}
}
