/*
 * A profile screen that shows the user's ID, avatar, phone, email status, time-bank count and app
 * version, plus a countdown for an RNG goods item. It also offers sign-out, avatar upload, full
 * registration and email confirmation. While the screen is enabled, FillInfo is subscribed to
 * UserDataManager.userDataUpdated, so later data updates refresh the shown fields. OnDisable
 * removes that subscription. Signing out deletes the stored user hash, clears user data and
 * reloads the current scene.
 */
using System;
using UI;
using UI.Views.RouletteView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ProfileScreen : ScreenComponent
{
    [SerializeField] private Button fullRegistraionButton;
    [SerializeField] private Text numberText;
    [SerializeField] private GameObject numberTextContainer;
    [SerializeField] private Text idText;
    [SerializeField] private Text idAlternativeText;
    [SerializeField] private GameObject infoPanel;
    [SerializeField] private Button exitButton;
    [SerializeField] private Image avatarImage;
    [SerializeField] private Image avatarAlternativeImage;
    [SerializeField] private Button editAvatarButton;
    [SerializeField] private Text versionText;
    [SerializeField] private Text timeBankCount;
    [SerializeField] private GameObject timeBank;
    [SerializeField] private TimeLeftTimer timeLeftTimer;

    [Space]
    [SerializeField] private GameObject mainPanel;

    [SerializeField] private GameObject emailContainer;
    [SerializeField] private Text emailText;
    [SerializeField] private Button emailButton;

    private List<ScreenComponent> screensToHide = new List<ScreenComponent>();

    /// <summary>
    /// Set to true whenever the screen is enabled; nothing in this class sets it back.
    /// </summary>
    public static bool profileScreen;
    protected NetworkHelper networkHelper = new NetworkHelper();

    public void ShowOptions()
    {
        FindObjectOfType<MainBottomMenuScreen>().ShowScreen(null);
        ScreensController.GetScreen<OptionsScreen>().Show();
    }

    private void Start()
    {
        exitButton.onClick.AddListener(ShowExitDialog);
        editAvatarButton.onClick.AddListener(EditAvatar);
        fullRegistraionButton.onClick.AddListener(FullRegistration);
        emailButton.onClick.AddListener(ShowEmailConfirmationPopup);
    }

    private void OnEnable()
    {
        profileScreen = true;
        // Subscribed here and removed in OnDisable, so FillInfo follows updates only while the
        // screen is enabled.
        UserDataManager.Instance.userDataUpdated += FillInfo;
        // While the id is still 0, FillInfo is skipped here and left to the userDataUpdated event.
        if(UserDataManager.Instance.id != 0)
        {
            FillInfo();
        }
        
        infoPanel.SetActive(true);
        versionText.text = LocalizationManager.LangDictionary["Profile.Version"] + Application.version +
                           LocalizationManager.LangDictionary["Profile.Build"] + UserInfo.buildVersion;
        // The time bank block is hidden when the count is 0.
        timeBank.SetActive(SingletonBehaviour<UserDataManager>.Instance.TimeBanksCount != 0);
        timeBankCount.text = Convert.ToString(SingletonBehaviour<UserDataManager>.Instance.TimeBanksCount);

        UserDataManager.UserGoodsItem rngGoodsItem = SingletonBehaviour<UserDataManager>.Instance.RngInputGoodsItem;
        if (rngGoodsItem != null)
        {
            Debug.Log("START TIMER");
            // product_expiry_date is read as milliseconds since the Unix epoch. For example,
            // 86,400,000 becomes 86,400 seconds, one day after the epoch.
            DateTime startDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            startDateTime = startDateTime.AddSeconds(Convert.ToDouble(rngGoodsItem.product_expiry_date) / 1000);
            timeLeftTimer.StartTimer(startDateTime);
        }
        else
        {
            // Without that goods item, the countdown is hidden.
            timeLeftTimer.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Skips unsubscribing when no UserDataManager instance exists.
        if (UserDataManager.Instance != null)
        {
            UserDataManager.Instance.userDataUpdated -= FillInfo;
        }
    }

    public void FillInfo()
    {
        // The email row appears only for fully registered users. It shows a confirm prompt until
        // the email is confirmed, and the address itself after that.
        emailContainer.SetActive(UserDataManager.Instance.FullRegistration);
        if (emailContainer.activeInHierarchy)
        {
            if (!UserDataManager.Instance.email_confirmed)
            {
                emailText.text = LocalizationManager.LangDictionary["Profile.ConfirmEmail"];
            }
            else
            {
                emailText.text = UserDataManager.Instance.email;
            }
        }

        // The phone number is shown only when status equals 2.
        numberTextContainer.SetActive(UserDataManager.Instance.status == 2);
        if (numberTextContainer.activeInHierarchy)
        {
            numberText.text = UserDataManager.Instance.phone;
        }

        idText.text = idAlternativeText.text = "ID: " + UserDataManager.Instance.id.ToString();
        // Both avatar images copy the sprite currently held by UserInfo's avatar loader.
        avatarImage.sprite = avatarAlternativeImage.sprite = FindObjectOfType<UserInfo>().avatarLoader.avatarImage.sprite;
    }

    private void ShowExitDialog()
    {
        // The info panel is hidden while the sign-out dialog is open and shown again if the user
        // cancels.
        infoPanel.SetActive(false);

        PopupsController.GetPopup<ConfirmDialog>().ShowDialog(
            LocalizationManager.LangDictionary["Profile.Exit"],
            LocalizationManager.LangDictionary["Profile.SignOutText"],
           () => ExitDialogResult(true),
            () => ExitDialogResult(false));
    }

    private void ShowEmailConfirmationPopup()
    {
        PopupsController.GetPopup<EmailConfirmationPopup>().Show();
    }

    private void ExitDialogResult(bool confirm)
    {
        if(confirm)
        {
            // The stored user hash is deleted before the active scene is reloaded, so the reloaded
            // scene finds no saved hash.
            PlayerPrefs.DeleteKey("user_hash");
            UserDataManager.Instance.Clear();
            ScreensController.GetScreen<TopPanelScreen>().Hide();
            ScreensController.GetScreen<MainBottomMenuScreen>().Hide();
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else
            infoPanel.SetActive(true);

    }

    private void EditAvatar()
    {
        FindObjectOfType<TextureLoader>().StartPickImage(UploadAvatar);
    }

    private void UploadAvatar(Texture2D avatarTex)
    {
        // The new avatar is displayed at once, before the upload reply arrives.
        avatarImage.sprite = avatarAlternativeImage.sprite = TextureLoader.SpriteFromTex2D(avatarTex);

        var formFields = new Dictionary<string, object>();
        formFields.Add("user_hash", UserInfo.UserHash);
        // The texture is sent as JPEG bytes in a form field, not as JSON.
        formFields.Add("file", avatarTex.EncodeToJPG());
        StartCoroutine(networkHelper.Post("service/client/upload_avatar", formFields,   
            (response)=>{
                ServerResponse sr = JsonUtility.FromJson<ServerResponse>(response);
                if(sr.success)
                {
                    // On success, the server's content value becomes the name under which the
                    // avatar is saved, and user data is then requested again.
                    AvatarLoader.SaveAvatarWithName(sr.content, TextureLoader.SpriteFromTex2D(avatarTex));
                    UserDataManager.Instance.UpdateUserData();
                }
                else
                {
                    PopupsController.GetPopup<InfoPopup>().ShowDialog(LocalizationManager.LangDictionary["Error"], LocalizationManager.LangDictionary["Different.FailedToLoadAvater"]);
                }
            }));
    }

    private void FullRegistration()
    {
        // Clears the current user data before switching to the login screen and hiding the top and
        // bottom panels.
        UserDataManager.Instance.Clear();
        FindObjectOfType<MainBottomMenuScreen>().ShowScreen(null);
        ScreensController.GetScreen<LoginScreenController>().Show();
        ScreensController.GetScreen<TopPanelScreen>().Hide();
        ScreensController.GetScreen<MainBottomMenuScreen>().Hide();
    }

    public override void Show()
    {
        base.Show();
        // Reactivates the main panel when the screen is shown, in case it was left inactive.
        if(!mainPanel.activeInHierarchy)
            mainPanel.SetActive(true);
    }
}
