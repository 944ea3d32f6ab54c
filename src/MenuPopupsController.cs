using System;
using UnityEngine;

public class MenuPopupsController : MonoBehaviour
{
    /// <summary>
    /// Set by a game scene when the opponent declined, for the menu to tell the player.
    /// </summary>
    public static bool showPlayerDeclineGamePopup;

    private TournamentLobbyMessagesHandler tMessagesHandler;

    private void Start()
    {
        // The tournament messages (registration, rebuy, reminders, delay, cancel) show in the menu's
        // InfoPopup, as they do in a game scene's. The handler is the one kept across scenes, not the
        // copy that a reloaded menu brings and removes.
        tMessagesHandler = AMQPConnectionManager.Instance.GetComponent<TournamentLobbyMessagesHandler>();
        tMessagesHandler.showInfoPopup += ShowTournamentInfoPopup;
        if (showPlayerDeclineGamePopup)
        {
            showPlayerDeclineGamePopup = false;
            ShowInfoPopup(LocalizationManager.LangDictionary["Notification"], LocalizationManager.LangDictionary["Opponent"] + " " + LocalizationManager.LangDictionary["LongBackgammon.DeclinedOffer"], null, 0);
        }
    }

    private void OnDestroy()
    {
        tMessagesHandler.showInfoPopup -= ShowTournamentInfoPopup;
    }

    private void ShowTournamentInfoPopup(string header, string message, float closeDelay, Action onClose)
    {
        ShowInfoPopup(header, message, onClose, closeDelay);
    }

    public void ShowInfoPopup(string header, string message, Action onClose, float closeDelay)
    {
        PopupsController.GetPopup<InfoPopup>().ShowDialog(header, message, onClose, closeDelay);
    }
}
