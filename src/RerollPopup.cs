/*
 * Fills in the reroll popup text: equal dice show the same-amount message, otherwise a thrower
 * message, the count and a points word.
 */
using UnityEngine;
using UnityEngine.UI;

public class RerollPopup : Popup
{

    [SerializeField]
    Text playerRollInfoText;
    
    public void Show(int dices, bool localPlayerIsMoving, bool playersDiceEquals)
    {
        if (playersDiceEquals)
        {
            playerRollInfoText.text = LocalizationManager.LangDictionary["SameAmount"];

        } else
        {
            // The opponent text is chosen when the local player is moving. Example: dices 5 while
            // not moving gives YourThrew, then " 5 ", then Points2; only a value of 2 takes
            // Points1.
            playerRollInfoText.text = (localPlayerIsMoving ? LocalizationManager.LangDictionary["YourOpponentThrew"] : LocalizationManager.LangDictionary["YourThrew"]) + " " + dices + (dices == 2 ? " " + LocalizationManager.LangDictionary["Points1"] : " " + LocalizationManager.LangDictionary["Points2"]);
        }

        Show();
    }
}
