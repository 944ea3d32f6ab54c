using System;
using UnityEngine;

public class MenuPopupsController : MonoBehaviour
{
    /// <summary>
    /// Set by a game scene when the opponent declined, for the menu to tell the player.
    /// </summary>
    public static bool showPlayerDeclineGamePopup;

    public void ShowInfoPopup(string header, string message, Action onClose, float closeDelay)
    {
        PopupsController.GetPopup<InfoPopup>().ShowDialog(header, message, onClose, closeDelay);
    }
}
