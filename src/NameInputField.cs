/*
 * Shows the user's name in an input field that stays inactive until the change button enables and
 * focuses it. Finishing the edit disables the field again and sends a rename request. A successful
 * reply stores the new name in UserInfo and UserDataManager. An empty entry, a rejected request or
 * a network error puts the stored name back.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameInputField : MonoBehaviour
{
    private NetworkHelper networkHelper = new NetworkHelper();

    [SerializeField] private InputField _inputField;
    [SerializeField] private Button _changeButton;

    [SerializeField] private Text inputText;
    [SerializeField] private RectTransform inputTextRect;
    [SerializeField] private RectTransform inputTransparentTextRect;

    private void Start()
    {
        _inputField.onEndEdit.AddListener(ChangingDone);
        _inputField.onValueChanged.AddListener(OnValueChanged);
        _changeButton.onClick.AddListener(StartNicknameChanging);
    }

    private void OnEnable()
    {
        // Refreshes both the field and the display text from UserInfo each time the object is
        // enabled.
        var userInfo = FindObjectOfType<UserInfo>();
        _inputField.text = userInfo.Name;
        inputText.text = userInfo.Name;
    }

    private void Update()
    {
        // Keeps the second rect the same size as the text rect on every frame.
        inputTransparentTextRect.sizeDelta = inputTextRect.sizeDelta;
    }

    private void OnValueChanged(string value)
    {
        Debug.Log(value);
        inputText.text = value;
        // Mirrors each keystroke into the separate display text.
        _inputField.text = value;
    }

    private void StartNicknameChanging()
    {
        Debug.Log("Start changing");
        _inputField.enabled = true;
        _inputField.interactable = true;
        _inputField.ActivateInputField();
    }

    private void ChangingDone(string nickname)
    {
        _inputField.enabled = false;
        // An empty name sends no request and restores the current name.
        if (string.IsNullOrEmpty(nickname))
        {
            _inputField.text = FindObjectOfType<UserInfo>().Name;
            return;
        }

        string editNameRequestJSON = JsonUtility.ToJson(new ChangeNameRequest()
        {
            user_hash = UserInfo.UserHash, user_name = nickname
        });
        
        // Until the reply arrives, the field keeps the new nickname. Both the failure branch and
        // the error callback revert it.
        StartCoroutine(networkHelper.Post("service/client/rename", editNameRequestJSON, response =>
        {
            var sr = JsonUtility.FromJson<ServerResponse>(response);
            if (sr.success)
            {
                FindObjectOfType<UserInfo>().Name = nickname;
                UserDataManager.Instance.userName = nickname;
            }
            else
            {
                _inputField.text = FindObjectOfType<UserInfo>().Name;
            }
        }, error => _inputField.text = FindObjectOfType<UserInfo>().Name));
    }
}

[System.Serializable]
class ChangeNameRequest : ServerRequest
{
    public string user_name = "";
}
