/*
 * Runs two-step phone verification: the typed number is posted so the server sends an SMS code,
 * then the typed code is posted with the same number to activate the user. Change listeners keep
 * phone and code current, so each request sends what was last typed. A successful activation
 * stores the reply content as UserInfo.UserHash and loads the menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FullRegistrationScreen : ScreenComponent
{
	public MobileNumberField mobileNumberField;
	public InputField codeInputField;
	public Button sendSmsButton;
	public Button acceptCodeButton;
	public Button backButton;
	public GameObject loadingIndicator;
	public GameObject loadingIndicator1;
	public GameObject smsInput;
	string code;
	string phone;

	NetworkHelper networkHelper = new NetworkHelper();

	[System.Serializable]
	class SendPhoneRequest : ServerRequest
	{
		public string phone = "";
	}

	[System.Serializable]
	class SendCodeRequest : SendPhoneRequest
	{
		public string sms_code = "";
	}
	
	void Start ()
	{
		sendSmsButton.onClick.AddListener(SendPhone);
		mobileNumberField.mobileNumberChanged += SetPhone;
		backButton.onClick.AddListener(Back);
		codeInputField.onValueChanged.AddListener(SetSmsCode);
		acceptCodeButton.onClick.AddListener(SendSmsCode);
	}
	
	/// <summary>
	/// Each showing restarts at the first step: number cleared and editable, send button visible,
	/// SMS step and both loaders hidden.
	/// </summary>
	void OnEnable()
	{
		mobileNumberField.Clear();
		codeInputField.text = "";
		sendSmsButton.gameObject.SetActive(true);
		smsInput.gameObject.SetActive(false);
		loadingIndicator.SetActive(false);
		loadingIndicator1.SetActive(false);
		mobileNumberField.Interactable = true;
	}

	void Back()
	{
		SceneManager.LoadScene("menu");
	}
	
	public void SetPhone(string _phone)
	{
		// An empty number disables the send button and dims it to half alpha; the button needs a
		// CanvasGroup on the same object.
		bool value = !string.IsNullOrEmpty(_phone);
		sendSmsButton.interactable = value;
		sendSmsButton.GetComponent<CanvasGroup>().alpha = value ? 1 : 0.5f;
		phone = _phone;
	}

	public void SetSmsCode(string _smsCode)
	{
		code = _smsCode;
	}

	public void SendPhone()
	{
		// Locking the number and hiding the button while the request runs keeps the phone from
		// changing or being sent twice.
		mobileNumberField.Interactable = false;
		sendSmsButton.gameObject.SetActive(false);
		loadingIndicator.SetActive(true);

		SendPhoneRequest request = new SendPhoneRequest
		{
			user_hash = UserInfo.UserHash,
			phone = phone
		};


		string json = JsonUtility.ToJson(request);
		StartCoroutine(networkHelper.Post("service/guest/send_activation_code", json, (string response) =>
		{
			loadingIndicator.SetActive(false);
			ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);
			if (serverResponse.success)
			{
				Debug.Log("Phone sent success");
				smsInput.gameObject.SetActive(true);
			}
			else
			{
				// Failure restores the first step for a retry; on success the number stays locked
				// and only the SMS step appears.
				mobileNumberField.Interactable = true;
				sendSmsButton.gameObject.SetActive(true);
				Debug.Log("Phone sent error " + serverResponse.code);
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[serverResponse.code]);
			}
		}));
	}

	public void SendSmsCode()
	{
		// Hiding the accept button blocks a second submit until a reply arrives, whether it
		// succeeds or not.
		acceptCodeButton.gameObject.SetActive(false);
		loadingIndicator1.SetActive(true);

		// Because the type inherits phone, the request JSON holds user_hash, phone and sms_code.
		SendCodeRequest request = new SendCodeRequest
		{
			user_hash = UserInfo.UserHash,
			sms_code = code,
			phone = phone
		};

		string json = JsonUtility.ToJson(request);
		StartCoroutine(networkHelper.Post("service/guest/activate", json, (string response) =>
		{
			acceptCodeButton.gameObject.SetActive(true);
			loadingIndicator1.SetActive(false);
			ServerResponse serverResponse = JsonUtility.FromJson<ServerResponse>(response);
			if (serverResponse.success)
			{
				UserInfo.UserHash = serverResponse.content;
				Back();
			}
			else
			{
				PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], ResponseCodesMessages.messages[serverResponse.code]);
			}
		}));
	}
}
