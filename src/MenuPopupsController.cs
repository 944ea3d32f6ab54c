using System;
using UnityEngine;

public class MenuPopupsController : MonoBehaviour
{
    /// <summary>
    /// Set by a game scene when the opponent declined, for the menu to tell the player.
    /// </summary>
    public static bool showPlayerDeclineGamePopup;

    private void Start()
    {
        if (showPlayerDeclineGamePopup)
        {
            showPlayerDeclineGamePopup = false;
            ShowInfoPopup(LocalizationManager.LangDictionary["Notification"], LocalizationManager.LangDictionary["Opponent"] + " " + LocalizationManager.LangDictionary["LongBackgammon.DeclinedOffer"], null, 0);
        }
    }

    public void ShowInfoPopup(string header, string message, Action onClose, float closeDelay)
    {
        PopupsController.GetPopup<InfoPopup>().ShowDialog(header, message, onClose, closeDelay);
    }
}
