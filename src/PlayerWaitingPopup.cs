/*
 * Popup shown while waiting for an opponent. Its cancel button asks the scene's
 * BackgammonGameController to cancel the game, is disabled after one press, and is re-enabled each
 * time the popup is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerWaitingPopup : MonoBehaviour
{
    [SerializeField]
    private Button cancelButton;

	// Use this for initialization
	void Start ()
    {
        cancelButton.onClick.AddListener(CancelGame);	
	}
	
	void OnEnable ()
    {
        cancelButton.interactable = true;		
	}

    void CancelGame()
    {
        cancelButton.interactable = false;

        var gameController = FindObjectOfType<BackgammonGameController>();
        if (gameController != null)
            gameController.CancelGame();
    }
}
