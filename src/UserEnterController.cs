/*
 * Posts the stored user hash and device identifier to the login path. On success it saves the
 * returned hash, game types and rabbit_* credentials, shows a reward popup for the gift-gold code
 * and any pending tournament-prize popup, then hands the content to the callback. A failed
 * response gives the callback null, and with no stored hash nothing is sent and the callback never
 * runs.
 */
using System;
using UnityEngine;

public class UserEnterController : MonoBehaviour
{
	private class SetLoginTimeRequest : ServerRequest
	{
		public string guid = "";
	}

	private const string requestPath = "service/client/login";

	private NetworkHelper networkHelper = new NetworkHelper();

	public void SendRequest(Action<SetLoginTimeResponseContent> responseCallback = null)
	{
		string userHash = UserInfo.UserHash;
		if (string.IsNullOrEmpty(userHash))
		{
			Debug.LogWarning("User hash отсутствует");
			return;
		}
		SetLoginTimeRequest request = new SetLoginTimeRequest
		{
			user_hash = userHash,
			guid = DeviceInfo.DeviceIdentifier
		};
		string body = JsonUtility.ToJson(request);
		// The coroutine runs on this MonoBehaviour, so deactivating or destroying its GameObject
		// before the reply arrives stops it and the handler never runs.
		StartCoroutine(networkHelper.Post(requestPath, body, delegate(string response)
		{
			SetLoginTimeResponse setLoginTimeResponse = JsonUtility.FromJson<SetLoginTimeResponse>(response);
			if (setLoginTimeResponse.success)
			{
				UserInfo.UserHash = setLoginTimeResponse.content.user_hash;
				UserDataManager.Instance.game_types = setLoginTimeResponse.content.game_types;
				UserInfo.RabbitLogin = setLoginTimeResponse.content.rabbit_user;
				UserInfo.RabbitPassword = setLoginTimeResponse.content.rabbit_pass;
				UserInfo.SelfQueue = setLoginTimeResponse.content.rabbit_queue;
				if (setLoginTimeResponse.code == ResponseCodes.LOGIN_GIFT_GOLD)
				{
					PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Reward"], LocalizationManager.LangDictionary["Different.DailyReward"], delegate
					{
						UserDataManager.Instance.UpdateUserData();
					}, 3f, 0);
				}
				if (PlayerPrefs.HasKey("WinMessageData") && !string.IsNullOrEmpty(GameUtil.GetWinMessageData()))
				{
					WinMessageData winMessageData = JsonUtility.FromJson<WinMessageData>(GameUtil.GetWinMessageData());
					// The stored message is cleared before the popup is shown, so the same prize
					// popup is not shown again on a later login.
					GameUtil.SetWinMessageData("");
					PopupsController.GetPopup<TournamentPrizePopupController>().ShowPopup(winMessageData);
				}
				if (responseCallback != null)
				{
					responseCallback(setLoginTimeResponse.content);
				}
			}
			else if (responseCallback != null)
			{
				responseCallback(null);
			}
		}));
	}
}
