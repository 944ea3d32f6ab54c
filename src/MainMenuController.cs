/*
 * Keeps the device screen awake, resets the interface root's top offset and checks the sound
 * option at start. It also turns the Escape key into a toggle for an exit confirmation dialog.
 */
using UnityEngine;

public class MainMenuController : MonoBehaviour {

    public RectTransform interfaceRoot;
    public LoadingOverlay loadingOverlay;

    float testTimer;

	void Awake () {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	void Start () {
		DetectIphoneX();

		ApplicationSettings.CheckSoundsOption();
	}

    void DetectIphoneX()
    {
	    // Only the top offset is set, to zero; the x value is kept as it was.
	    interfaceRoot.offsetMax = new Vector2(interfaceRoot.offsetMax.x, 0);
    }

    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            var popup = PopupsController.GetPopup<ConfirmDialog>();
            // If the confirm dialog is already showing, Escape dismisses it through its decline
            // handler. Otherwise Escape opens the dialog with Application.Quit as its confirm
            // action.
            if (popup.gameObject.activeSelf)
            {
                popup.OnDeclineButton();
                return;
            }
            
            popup.ShowDialog(LocalizationManager.LangDictionary["Profile.Exit"], LocalizationManager.LangDictionary["Different.SureExitApplication"], Application.Quit);
        }
	}
}
