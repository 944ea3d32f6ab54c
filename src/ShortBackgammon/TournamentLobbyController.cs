/*
 * Shows the lobby of one tournament, chosen by tournamentId, and keeps it current by pinging the
 * server through the lobby messages handler every few seconds while the connection is up.
 * Tournament updates from the handler are filtered by id, stored, and pushed to the info,
 * structure and reward panels and to the registration button. The button's label and click action
 * follow the tournament's status and the player's standing: register, unregister, rebuy, or
 * hidden. A confirmed action sends a request, hides the button and shows the spinner until the
 * next update or a failure event refreshes the button. Disabling the lobby clears the stored
 * tournament and resets the ping state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ShortBackgammon
{
    public class TournamentLobbyController : MonoBehaviour
    {
        public long tournamentId;

        [SerializeField]
        ClubController clubController;

        [SerializeField]
        Button registrationButton;
        [SerializeField]
        Button backButton;
        [SerializeField]
        Text registrationButtonText;
        [SerializeField]
        GameObject diamondButtonReg;

        [SerializeField]
        TournamentLobbyInfo lobbyInfo;
        [SerializeField]
        TournamentLobbyStructure lobbyStructure;
        [SerializeField]
        TournamentLobbyReward lobbyReward;
        [SerializeField]
        TournamentTourStructure tourStrucure;

        [SerializeField]
        TabsController tabsController;
        [SerializeField]
        GameObject[] tabsTexts;

        [SerializeField]
        Text tournamentNameText;
        [SerializeField]
        Text tournamentGameTypeText;

        [SerializeField]
        GameObject loadingIndicator;

        Tournament tournament;
        TournamentLobbyMessagesHandler lobbyMessagesHandler;
        TournamentStageComparer tsc = new TournamentStageComparer();

        /// <summary>
        /// Starts equal to lobbyPingDelay so the first connected frame sends a ping at once instead
        /// of waiting three seconds; OnDisable restores this value.
        /// </summary>
        float lobbyPingTimer = 3;
        float lobbyPingDelay = 3;
        /// <summary>
        /// True only for the first ping after each enable; Update passes it along and then clears
        /// it, so later pings send false.
        /// </summary>
        bool sendData = true;
        /// <summary>
        /// Kept between UpdateRegistrationButton and Rebuy so the rebuy popup asks for the same
        /// amount the button shows.
        /// </summary>
        float rebuyCost;

        public Tournament Tournament { get { return tournament; } }

        public string TournamentName { set { tournamentNameText.text = value; } }

        public int TournamentGameTypeText
        {
            set
            {
                // Values other than the two backgammon types leave the text as it was.
                switch (value)
                {
                    case Constants.GameTypes.LONG_BACKGAMMON:
                        tournamentGameTypeText.text = LocalizationManager.LangDictionary["Longgammon"];
                        break;
                    case Constants.GameTypes.SHORT_BACKGAMMON:
                        tournamentGameTypeText.text = LocalizationManager.LangDictionary["Backgammon"];
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribes to the handler found in the scene, and OnDestroy removes the same two
        /// handlers. Assigning tabSelected replaces any earlier callback instead of adding one.
        /// </summary>
        void Awake()
        {
            lobbyMessagesHandler = FindObjectOfType<TournamentLobbyMessagesHandler>();
            lobbyMessagesHandler.tournamentInfoUpdated += TournamentInfoReceived;
            lobbyMessagesHandler.registerInTournamentFailed += UpdateRegistrationButton;

            tabsController.tabSelected = OnTabShow;
            backButton.onClick.AddListener(OnBackButton);
        }

        void OnDestroy()
        {
            lobbyMessagesHandler.tournamentInfoUpdated -= TournamentInfoReceived;
            lobbyMessagesHandler.registerInTournamentFailed -= UpdateRegistrationButton;
        }

        /// <summary>
        /// Clearing tournament makes later button updates return early until a fresh update
        /// arrives. The timer and flag are reset so the next enable pings at once with sendData
        /// true.
        /// </summary>
        void OnDisable()
        {
            tournament = null;
            lobbyPingTimer = 3;
            registrationButton.gameObject.SetActive(false);
            loadingIndicator.SetActive(false);
            sendData = true;
            lobbyInfo.OnDisableObject();
        }

        /// <summary>
        /// Time only accumulates while connected, so a disconnect pauses the countdown. Example:
        /// the timer starts at 3, so the first connected frame pings and resets it to 0, and the
        /// next ping follows once the frames have added up 3 more seconds.
        /// </summary>
        private void Update()
        {
            if (AMQPConnectionManager.Instance.IsConnected)
            {
                lobbyPingTimer += Time.deltaTime;
                if (lobbyPingTimer >= lobbyPingDelay)
                {
                    lobbyPingTimer = 0;
                    lobbyMessagesHandler.SendTournamentLobbyPing(tournamentId, sendData);
                    sendData = false;
                }
            }
        }

        /// <summary>
        /// Exactly one tab text is shown for each index. Panels map 0 to info, 1 to structure and 2
        /// to reward, and any other index hides all three.
        /// </summary>
        void OnTabShow(int index)
        {
            for (int i = 0; i < tabsTexts.Length; i++)
            {
                tabsTexts[i].SetActive(i == index);
            }

            lobbyInfo.gameObject.SetActive(index == 0);
            lobbyStructure.gameObject.SetActive(index == 1);
            lobbyReward.gameObject.SetActive(index == 2);
        }

        /// <summary>
        /// While the lobby is hidden, updates are dropped and the stored tournament is cleared. The
        /// field is set before UpdateRegistrationButton because that method reads it.
        /// </summary>
        void TournamentInfoReceived(Tournament tournament)
        {
            if (!gameObject.activeInHierarchy)
            {
                this.tournament = null;
                return;
            }

            if (tournamentId != tournament.tournamentId)
                return;
            this.tournament = tournament;

            UpdateRegistrationButton();

            // Game type and point limit are copied from the stored tournament into the tour
            // structure before the panels refresh.
            tourStrucure.gameType = Tournament.gameType;
            tourStrucure.maxPoints = Tournament.maxPoints;

            lobbyInfo.UpdateInfo();
            lobbyStructure.UpdateInfo();
            lobbyReward.UpdateInfo();
        }

        /// <summary>
        /// The failure event also calls this method; before a tournament is received (or while the
        /// lobby is hidden) it only hides the spinner.
        /// </summary>
        void UpdateRegistrationButton()
        {
            loadingIndicator.SetActive(false);

            if (tournament == null)
                return;

            // Before the start, a registered player gets unregistration. Otherwise the label
            // carries the entry fee: a fee of 50 gives the Registration text followed by " 50",
            // and a zero fee adds nothing and hides the diamond.
            if (tournament.status == TournamentStatus.UnStart)  // еще не начался
            {
                if (tournament.PlayerInTournament)
                {
                    diamondButtonReg.SetActive(false);
                    EnableRegistrationButton(LocalizationManager.LangDictionary["Unregistration"], Unregistration);
                }
                else
                {
                    string enterAmountText = tournament.enterAmount != 0 ? " " + tournament.enterAmount : "";

                    diamondButtonReg.SetActive(tournament.enterAmount > 0);
                    EnableRegistrationButton(LocalizationManager.LangDictionary["Registration"] + enterAmountText, Registration);
                }
            }
            else if (tournament.status == TournamentStatus.InProcess || tournament.status == TournamentStatus.OnBreak) //  1 и 3 - в процессе или перерыв
            {
                // Stages are sorted with the stage comparer so that the last element is the one
                // checked for the player. The sort reorders the tournament's own list.
                tournament.stages.Sort(tsc);

                // The button is hidden, with no spinner, when the player is already in the last
                // stage or the tournament allows no rebuy.
                if (tournament.stages[tournament.stages.Count - 1].PlayerInStage || !tournament.reBuy)
                {
                    DisableRegistrationButton(false);
                }
                else
                {
                    diamondButtonReg.SetActive(tournament.enterAmount > 0);

                    // The current user is matched by id among the participants. If no match is
                    // found, thisPlayer stays null.
                    Participant thisPlayer = null;
                    for (int i = 0; i < tournament.participants.Count; i++)
                    {
                        if (UserDataManager.Instance.id == tournament.participants[i].user_id)
                        {
                            thisPlayer = tournament.participants[i];
                            break;
                        }
                    }

                    // Rebuy costs the maximum rebuy amount minus the player's balance, rounded
                    // to the nearest int (a half to the even one). For example, a maximum of 100
                    // with a balance of 30.7 gives 100 − 31 = 69. A player not listed as a
                    // participant pays the full maximum.
                    rebuyCost = thisPlayer == null
                        ? tournament.maxReBuyCost
                        : tournament.maxReBuyCost - System.Convert.ToInt32(thisPlayer.balance);

                    EnableRegistrationButton(LocalizationManager.LangDictionary["Rebuy"] + " " + rebuyCost, Rebuy);
                }
            }
            else
            {
                DisableRegistrationButton(false);
            }
        }

        /// <summary>
        /// Each of the three actions asks for confirmation first. Only on confirm is the request
        /// sent and the button replaced by the spinner, which stays until an update or the failure
        /// event calls UpdateRegistrationButton.
        /// </summary>
        void Registration()
        {
            PopupsController.GetPopup<TournamentRegistrationPopup>().ShowPopup(
                LocalizationManager.LangDictionary["RegistrationL"],
                LocalizationManager.LangDictionary["ConfirmTournamentRegistration"],
                System.Convert.ToInt32(tournament.enterAmount),
                () =>
                {
                    // The last argument true asks to register; Unregistration sends false through
                    // the same call.
                    lobbyMessagesHandler.RegisterInTournament(tournamentId, clubController.ClubId, true);
                    DisableRegistrationButton(true);
                });

        }

        void Unregistration()
        {
            PopupsController.GetPopup<ConfirmDialog>().ShowDialog(
                LocalizationManager.LangDictionary["Unregister"],
                LocalizationManager.LangDictionary["WantToUnregister"],
                () =>
                {
                    lobbyMessagesHandler.RegisterInTournament(tournamentId, clubController.ClubId, false);
                    DisableRegistrationButton(true);
                });
        }

        void Rebuy()
        {
            PopupsController.GetPopup<TournamentRegistrationPopup>().ShowPopup(
                LocalizationManager.LangDictionary["ReBuy1"],
                LocalizationManager.LangDictionary["CannotRefuseRebuy"] + ".\n" + LocalizationManager.LangDictionary["RegisterInTournament"] + "?",
                System.Convert.ToInt32(rebuyCost),
                () =>
                {
                    lobbyMessagesHandler.Rebuy(tournamentId, clubController.ClubId);
                    DisableRegistrationButton(true);
                });
        }

        void DisableRegistrationButton(bool activateLoadingIndicator)
        {
            registrationButton.gameObject.SetActive(false);
            loadingIndicator.SetActive(activateLoadingIndicator);
        }

        /// <summary>
        /// Listeners are removed before adding, so a click runs only the latest action and not
        /// every action set since the lobby opened.
        /// </summary>
        void EnableRegistrationButton(string buttonName, UnityAction buttonClickAction)
        {
            registrationButtonText.text = buttonName;

            registrationButton.onClick.RemoveAllListeners();
            registrationButton.onClick.AddListener(buttonClickAction);

            registrationButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns to the clubs screen through the bottom menu found in the scene.
        /// </summary>
        private void OnBackButton()
        {
            FindObjectOfType<MainBottomMenuScreen>().ShowClubs();
        }
    }
}
