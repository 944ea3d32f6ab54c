// The scenes, as the host declares them: for each, its root objects, the inspector values the code
// needs and which component each prefab field holds. Unset references are filled by the engine
// stand-in when the scene loads (DESIGN.md, "Scenes").
using HighLowGame;
using LongBackgammon;
using ShortBackgammon;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Points the game at the server at this address (the code names a fixed host).
    /// </summary>
    public static void Configure(string server)
    {
        NetworkHelper.host = server.TrimEnd('/') + "/api/";
        NetworkHelper.avatarLoadPath = server.TrimEnd('/') + "/photos/";
    }

    public static void Register()
    {
        EngineHost.RegisterScene("menu", Menu);
        // The game scenes come with their own work; until then they hold no objects.
        EngineHost.RegisterScene("ShortBackgammonGameScene", () => { });
        EngineHost.RegisterScene("LongBackgammonGameScene", () => { });
        EngineHost.RegisterScene("HighLowGameScene", () => { });
    }

    private static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var child = new GameObject(name);
        if (parent != null)
        {
            child.transform.SetParent(parent.transform);
        }
        child.SetActive(active);
        return child;
    }

    private static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
    {
        return Child(parent, name, active).AddComponent<T>();
    }

    private static Text Label(GameObject parent, string name, string text, bool active = true)
    {
        var label = Child<Text>(parent, name, active);
        label.text = text;
        return label;
    }

    private static Button Tap(GameObject parent, string name, UnityEngine.Events.UnityAction action, bool active = true)
    {
        var button = Child<Button>(parent, name, active);
        button.onClick.AddListener(action);
        return button;
    }

    // A prefab: its own avatar loaders, so that a row shows its own players' pictures.
    private static T Prefab<T>(GameObject prefabs, string name, params string[] avatarLoaders) where T : Component
    {
        var prefab = Child<Button>(prefabs, name).gameObject.AddComponent<T>();
        foreach (var field in avatarLoaders)
        {
            EngineHost.Set(prefab, field, Child<AvatarLoader>(prefab.gameObject, field));
        }
        return prefab;
    }

    private static void Menu()
    {
        // Kept across scene loads (SingletonBehaviour): the broker connection and the user's data.
        var managers = Child(null, "Managers");
        managers.AddComponent<AMQPConnectionManager>().AmqpConfigurationBundleConfing = (TextAsset)Resources.Load("amqp_configuration");
        managers.AddComponent<AMQPMessagesMainHandler>();
        managers.AddComponent<ConnectionProblemWindowManager>();
        managers.AddComponent<UserDataManager>();
        managers.AddComponent<TournamentLobbyMessagesHandler>();

        var lobby = Child(null, "Lobby");
        lobby.AddComponent<UserEnterController>();
        lobby.AddComponent<ReconnectMessagesHandler>();
        lobby.AddComponent<RalvevexLobbyMessagesHandler>();
        lobby.AddComponent<ShortBackgammonLobbyMessageHandler>();
        lobby.AddComponent<LongBackgammonLobbyMessageHandler>();

        var canvas = Child(null, "Canvas");
        canvas.AddComponent<MainMenuController>().loadingOverlay = Child<LoadingOverlay>(canvas, "loadingOverlay", false);
        canvas.AddComponent<MenuPopupsController>();
        var loader = canvas.AddComponent<ScreensScenesLoader>();
        loader.allScenesLoaded = new UnityEngine.Events.UnityEvent();
        loader.allScenesLoaded.AddListener(canvas.AddComponent<UserLoginChecker>().CheckUserLogin);

        var login = Child<LoginScreenController>(canvas, "LoginScreen", false);
        login.mobileFormatsJson = (TextAsset)Resources.Load("mobile_formats");
        login.mobileFormatsJsonEng = (TextAsset)Resources.Load("mobile_formats_eng");
        var countries = Child<CountrySelectionList>(login.gameObject, "CountrySelectionList");
        var item = Child<Button>(countries.gameObject, "itemPrefab", false).gameObject.AddComponent<CountrySelectionItem>();
        EngineHost.Set(countries, "itemPrefab", item);
        var registration = Child<FullRegistrationScreen>(login.gameObject, "FullRegistrationScreen");
        Child<MobileNumberField>(registration.gameObject, "MobileNumberField");
        registration.sendSmsButton = Child<Button>(registration.gameObject, "sendSmsButton");
        registration.sendSmsButton.interactable = false;
        registration.sendSmsButton.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
        registration.smsInput = Child(registration.gameObject, "smsInput", false);
        registration.codeInputField = Child<InputField>(registration.smsInput, "codeInputField");
        registration.acceptCodeButton = Child<Button>(registration.smsInput, "acceptCodeButton");

        Child<SetLoginTimeScreen>(canvas, "SetLoginTimeScreen", false);
        Child<TopPanelScreen>(canvas, "TopPanelScreen", false);
        var bottomMenu = Child<MainBottomMenuScreen>(canvas, "MainBottomMenuScreen", false);
        Child<Button>(bottomMenu.gameObject, "storeButton").onClick.AddListener(bottomMenu.ShowStore);
        Tap(bottomMenu.gameObject, "clubsButton", bottomMenu.ShowClubs);
        var store = Child<Store>(canvas, "Store", false);
        var tabs = Child<TabsController>(store.gameObject, "Tabs");
        EngineHost.Set(tabs, "tabs", new[] { Child(tabs.gameObject, "goldTab"), Child(tabs.gameObject, "crystalTab") });

        var popups = Child(canvas, "Popups");
        Child<InfoPopup>(popups, "InfoPopup", false);
        Child<ConfirmDialog>(popups, "ConfirmDialog", false);
        var connectionError = Child<InternetConnectionErrorPopup>(popups, "InternetConnectionErrorPopup", false);
        Child<Text>(connectionError.gameObject, "messageText").gameObject.AddComponent<TextLocalization>().stringName = "InternetConnectionError";
        Child<TournamentPrizePopupController>(popups, "TournamentPrizePopupController", false);
        Clubs(canvas, popups);
    }

    // The clubs screen, the club panel with the game-type picker and the games lobby, and their popups.
    private static void Clubs(GameObject canvas, GameObject popups)
    {
        var prefabs = Child(canvas, "Prefabs", false);
        var clubs = Child<ClubsScreenController>(canvas, "ClubsScreen", false);
        clubs.hideObjects = new GameObject[0];
        clubs.clubsScroll = Child(clubs.gameObject, "clubsScroll");
        clubs.content = Child<RectTransform>(clubs.clubsScroll, "content");
        var clubItem = Prefab<ClubUIView>(prefabs, "clubItem", "avatarLoader");
        Icon(clubItem, "userStateIcon", "member");
        Icon(clubItem, "agentIconIcon", "agent");
        Icon(clubItem, "createIconIcon", "creator");
        clubs.prefabClubItem = (RectTransform)clubItem.transform;
        clubs.clubInfo = ClubInfo(clubs.clubsScroll);
        Tap(clubs.clubsScroll, "enterClubButton", clubs.EnterClub);
        var bottomButtons = clubs.clubBottomButtons = Child<ClubBottomButtonsController>(clubs.clubsScroll, "ClubBottomButtons");
        bottomButtons.joinClubButton = (RectTransform)Tap(bottomButtons.gameObject, "joinClubButton", clubs.ShowJoinClubPopup).transform;
        bottomButtons.createClubButton = (RectTransform)Tap(bottomButtons.gameObject, "createClubButton", clubs.ShowCreateClubPopup).transform;
        clubs.joinClubPopup = Child<JoinClubPopup>(clubs.gameObject, "JoinClubPopup", false);
        clubs.joinCLubButton = Tap(clubs.joinClubPopup.gameObject, "joinCLubButton", clubs.JoinUser).gameObject;
        clubs.joinCLubLoadingIndicator = Child(clubs.joinClubPopup.gameObject, "joinCLubLoadingIndicator", false);
        Tap(clubs.joinClubPopup.gameObject, "closeButton", clubs.HideJoinClubPopup);
        clubs.clubCreatePopup = Child<ClubCreatePopup>(clubs.gameObject, "ClubCreatePopup", false);
        Tap(clubs.clubCreatePopup.gameObject, "closeButton", clubs.HideCreateClubPopup);

        var club = Child<ClubController>(clubs.gameObject, "panelClub", false);
        clubs.panelClub = club.gameObject;
        club.gameObject.AddComponent<ClubMenuButtonsController>();
        Tap(club.gameObject, "backButton", clubs.Back);
        club.clubInfo = ClubInfo(club.gameObject);
        club.avatarLoader = Child<AvatarLoader>(club.gameObject, "avatar");
        var types = Child<GamesTypesList>(club.gameObject, "GamesTypesList", false);
        EngineHost.Set(types, "backgammonGameButton", Tap(types.gameObject, "backgammonGameButton", clubs.ShowBackgammonGames));
        EngineHost.Set(types, "shortBackgammonGameButton", Tap(types.gameObject, "shortBackgammonGameButton", clubs.ShowShortBackgammonGames));
        EngineHost.Set(types, "ralvevexGameButton", Tap(types.gameObject, "ralvevexGameButton", clubs.ShowRalvevexGames));
        EngineHost.Set(types, "tournamentLobbyButton", Tap(types.gameObject, "tournamentLobbyButton", clubs.ShowTournamentHall));
        clubs.gameTypesList = clubs.GamesTypesList = types.gameObject;
        var lobby = Child<GamesLobbyList>(club.gameObject, "Games", false);
        clubs.gamesList = clubs.GamesList = lobby.gameObject;
        club.tournamentHall = clubs.TournamentHall = Child(club.gameObject, "TournamentHallContainer", false);
        club.tournamentLobby = Child(club.gameObject, "TournamentLobby", false);
        clubs.Replenishment = Child<Replenishment>(club.gameObject, "Replenishment", false).gameObject;
        clubs.CashTransfers = Child<CashTransferHistoryController>(club.gameObject, "CashTransfers", false).gameObject;
        clubs.CashCommision = Child<CashCommissionHistoryController>(club.gameObject, "CashCommision", false).gameObject;
        clubs.Manage = Child<ManageClub>(club.gameObject, "Manage", false).gameObject;
        club.inClubScreens = new[] { types.gameObject, lobby.gameObject, club.tournamentHall, club.tournamentLobby, clubs.Replenishment, clubs.CashTransfers, clubs.CashCommision, clubs.Manage };

        // The lobby: currency tabs, its buttons and one list for each game type.
        lobby.tabsController = Tabs(lobby.gameObject, "goldTab", "diamondsTab");
        lobby.createGameButton = Child<Button>(lobby.gameObject, "createGameButton");
        lobby.filterButton = Child<Button>(lobby.gameObject, "filterButton").gameObject;
        lobby.filterIsEnabled = Label(lobby.gameObject, "filterIsEnabled", "filter on").gameObject;
        lobby.subscribtionButton = Child<Button>(lobby.gameObject, "subscribtionButton").gameObject;
        var badge = lobby.subscribtionButton.AddComponent<GamesNotificationButton>().badge = Child<Badge>(lobby.subscribtionButton, "badge");
        EngineHost.Set(badge, "text", Child<Text>(badge.gameObject, "count"));
        lobby.emptyGamesStatus = Label(lobby.gameObject, "emptyGamesStatus", "No games", false);
        lobby.loadingGamesListIndicator = Child<Image>(lobby.gameObject, "loadingGamesListIndicator");
        Label(lobby.loadingGamesListIndicator.gameObject, "label", "Loading...");
        lobby.roomListParent = Child(lobby.gameObject, "rooms").transform;
        lobby.objects = new[] { lobby.createGameButton.gameObject };
        var highLow = Child<RalvevexGamesList>(lobby.gameObject, "RalvevexGamesList", false);
        highLow.roomListItemPrefab = Prefab<RalvevexGamesListItem>(prefabs, "highLowGame", "avatarLoader", "opponentAvatarLoader").gameObject;
        highLow.roomListGameInProcessPrefab = Prefab<RalvevexGamesListItem>(prefabs, "highLowGameInProcess", "avatarLoader", "opponentAvatarLoader").gameObject;
        var longList = Child<LongBackgammonGamesList>(lobby.gameObject, "LongBackgammonGamesList", false);
        var shortList = Child<ShortBackgammonGamesList>(lobby.gameObject, "ShortBackgammonGamesList", false);
        shortList.roomListItemPrefab = longList.roomListItemPrefab = BackgammonRow(prefabs, "backgammonGame");
        shortList.roomListGameInProcessPrefab = longList.roomListGameInProcessPrefab = BackgammonRow(prefabs, "backgammonGameInProcess");
        lobby.gamesLists = new GamesList[] { highLow, longList, shortList };

        // Each type's create popup and filter, in the lobby's order.
        var createHighLow = Child<CreateGameHighLowPopup>(popups, "CreateGameHighLowPopup", false);
        var createLong = Child<CreateGameLongBackgammonPopup>(popups, "CreateGameLongBackgammonPopup", false);
        var createShort = Child<CreateGameShortBackgammonPopup>(popups, "CreateGameShortBackgammonPopup", false);
        createShort.doublingToggle = Child<Toggle>(createShort.gameObject, "doublingToggle");
        createShort.doublingToggle.onValueChanged.AddListener(createShort.OnDoublingToggleChange);
        createShort.toggles2 = Child(createShort.gameObject, "toggles2", false);
        foreach (var field in new[] { "jacobyToggle", "beaverToggle", "autodoubleToggle" })
        {
            EngineHost.Set(createShort, field, Child<Toggle>(createShort.toggles2, field));
        }
        createShort.daviButton = Child<Button>(createShort.toggles2, "daviButton");
        createShort.daviCount = Child<Text>(createShort.toggles2, "daviCount");
        Tap(createShort.gameObject, "defaultsButton", createShort.SetDefaultStates);
        createShort.matchPointsContainer = Child(createShort.gameObject, "matchPointsContainer", false);
        createShort.pointsSlider = OddNumbersSlider(createShort.matchPointsContainer);
        createShort.tabsController = Tabs(createShort.gameObject, "gameTab", "matchTab");
        foreach (var popup in new Component[] { createHighLow, createLong, createShort })
        {
            var toggle = Child<CurrencyToggle>(popup.gameObject, "currencyToggle");
            var currencyButton = Child<Button>(toggle.gameObject, "currencyButton");
            EngineHost.Set(toggle, "button", currencyButton);
            if (popup == createShort)
            {
                createShort.currencyButton = currencyButton;
            }
            Icon(toggle, "goldImage", "gold");
            Icon(toggle, "diamondImage", "diamonds");
            EngineHost.Set(popup, "currencyToggle", toggle);
            Tap(popup.gameObject, "closeButton", ((PopupComponent)popup).Hide);
        }
        lobby.createGamePopups = new PopupComponent[] { createHighLow, createLong, createShort };
        var filter = Child<GamesFilter>(popups, "GamesFilter", false);
        filter.shortBackgammon = true;
        var shortFilter = Child<ShortBackgammonGamesFilter>(popups, "ShortBackgammonGamesFilter", false);
        CycleButtons(filter.gameObject, filter.ChangeProschetFrom, filter.ChangeProschetTo, filter.ChangePointCountMin, filter.ChangePointCountMax);
        CycleButtons(shortFilter.gameObject, shortFilter.ChangeProschetFrom, shortFilter.ChangeProschetTo, shortFilter.ChangePointCountMin, shortFilter.ChangePointCountMax);
        lobby.filterPopups = new PopupComponent[] { null, filter, shortFilter };
        Child<JoinGamePopup>(popups, "JoinGamePopup", false);
    }

    // A filter's buttons that step the cube and the points ranges.
    private static void CycleButtons(GameObject filter, params UnityEngine.Events.UnityAction[] actions)
    {
        var names = new[] { "proschetFromButton", "proschetToButton", "pointsCountMinButton", "pointsCountMaxButton" };
        for (int i = 0; i < names.Length; i++)
        {
            Tap(filter, names[i], actions[i]);
        }
    }

    // A backgammon lobby row, whose match block shows only for a match.
    private static GameObject BackgammonRow(GameObject prefabs, string name)
    {
        var row = Prefab<ShortBackgammonListItem>(prefabs, name, "avatarLoader", "opponentAvatarLoader");
        var matches = Child(row.gameObject, "matches");
        EngineHost.Set(row, "matches", matches);
        foreach (var field in new[] { "matchPoints", "matchPoints2", "firstPlayerMatchPoints", "secondPlayerMatchPoints" })
        {
            EngineHost.Set(row, field, Child<Text>(matches, field));
        }
        return row.gameObject;
    }

    // Tab buttons, each showing its tab and marked while its tab shows.
    private static TabsController Tabs(GameObject parent, params string[] names)
    {
        var tabs = Child<TabsController>(parent, "tabs");
        EngineHost.Set(tabs, "tabs", new GameObject[0]);
        for (int i = 0; i < names.Length; i++)
        {
            int index = i;
            var tab = Tap(tabs.gameObject, names[i], () => tabs.ShowTab(index)).gameObject.AddComponent<TabButton>();
            EngineHost.Set(tab, "tabIndex", index);
            EngineHost.Set(tab, "selectedMark", Label(tab.gameObject, "selected", "selected", false).gameObject);
        }
        return tabs;
    }

    // An icon: its picture is not drawn, so it shows a word in its place.
    private static void Icon(Component owner, string field, string word)
    {
        var icon = Child(owner.gameObject, field);
        Label(icon, "label", word);
        EngineHost.Set(owner, field, icon);
    }

    private static ClubInfo ClubInfo(GameObject parent)
    {
        var info = Child<ClubInfo>(parent, "clubInfo");
        EngineHost.Set(info, "avatarLoader", Child<AvatarLoader>(info.gameObject, "avatar"));
        Icon(info, "creatorIcon", "creator");
        Icon(info, "agentIcon", "agent");
        return info;
    }

    private static OddNumbersSlider OddNumbersSlider(GameObject parent)
    {
        var points = Child<OddNumbersSlider>(parent, "pointsSlider");
        var slider = Child<Slider>(points.gameObject, "slider");
        slider.minValue = 3;
        slider.maxValue = 13;
        slider.value = 3;
        EngineHost.Set(points, "slider", slider);
        return points;
    }
}
