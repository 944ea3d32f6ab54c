/*
 * Routes show and hide requests for the connection-lost message to the UI of the active scene,
 * matched by scene name. The menu uses the InternetConnectionErrorPopup from PopupsController. The
 * HighLow scene uses its own UIController, and both backgammon scenes share the other
 * UIController. Any other scene name does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConnectionProblemWindowManager : MonoBehaviour
{
    public void ShowWindow()
    {
        var scene = SceneManager.GetActiveScene().name;
        switch (scene)
        {
            case "menu":
                PopupsController.GetPopup<InternetConnectionErrorPopup>().Show();
                break;
            case "HighLowGameScene":
                // FindObjectOfType searches the loaded scene on every call, so the matching
                // controller has to exist and be active there.
                FindObjectOfType<HighLowGame.UIController>().ShowConnectionLostPopup();
                break;
            case "ShortBackgammonGameScene":
            case "LongBackgammonGameScene":
                FindObjectOfType<UIController>().ShowConnectionLostPopup();
                break;
        }
    }

    public void HideWindow()
    {
        var scene = SceneManager.GetActiveScene().name;
        switch (scene)
        {
            case "menu":
                PopupsController.GetPopup<InternetConnectionErrorPopup>().Hide();
                break;
            case "HighLowGameScene":
                FindObjectOfType<HighLowGame.UIController>().HideConnectionLostPopup();
                break;
            case "ShortBackgammonGameScene":
            case "LongBackgammonGameScene":
                FindObjectOfType<UIController>().HideConnectionLostPopup();
                break;
        }
    }
}
