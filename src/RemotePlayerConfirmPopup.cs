using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the table's creator to accept or decline the player who joined. No answer before the timer
/// ends counts as a decline.
/// </summary>
public class RemotePlayerConfirmPopup : MonoBehaviour
{
	[SerializeField]
	private AvatarLoader avatarLoader;
	[SerializeField]
	private Text playerName;
	[SerializeField]
	private Text idText;
	[SerializeField]
	private Text moneyText;
	[SerializeField]
	private GameObject diamondImage;
	[SerializeField]
	private GameObject goldImage;
	[SerializeField]
	private Button confirmButton;
	[SerializeField]
	private Button declineButton;
	[SerializeField]
	private TextTimer timer;
	[SerializeField]
	private float confirmTime = 20f;

	private void Start()
	{
		confirmButton.onClick.AddListener(Confirm);
		declineButton.onClick.AddListener(Decline);
	}

	/// <summary>
	/// currentTime is the Time.time the offer was shown, from which the timer counts.
	/// </summary>
	public void ShowConfirmDialog(long userId, string avatarPath, string name, string money, bool diamond, float currentTime)
	{
		avatarLoader.LoadAvatar(avatarPath);
		playerName.text = name;
		idText.text = LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + userId;
		moneyText.text = money;
		diamondImage.SetActive(diamond);
		goldImage.SetActive(!diamond);
		gameObject.SetActive(true);
		timer.StartTimer(confirmTime, currentTime, Decline);
	}

	private void Confirm()
	{
		FindObjectOfType<BackgammonGameController>().ConfirmOpponent();
		gameObject.SetActive(false);
	}

	private void Decline()
	{
		FindObjectOfType<BackgammonGameController>().DeclineOpponent();
		gameObject.SetActive(false);
	}
}
