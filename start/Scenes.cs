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
        var store = Child<Store>(canvas, "Store", false);
        var tabs = Child<TabsController>(store.gameObject, "Tabs");
        EngineHost.Set(tabs, "tabs", new[] { Child(tabs.gameObject, "goldTab"), Child(tabs.gameObject, "crystalTab") });

        var popups = Child(canvas, "Popups");
        Child<InfoPopup>(popups, "InfoPopup", false);
        Child<ConfirmDialog>(popups, "ConfirmDialog", false);
        var connectionError = Child<InternetConnectionErrorPopup>(popups, "InternetConnectionErrorPopup", false);
        Child<Text>(connectionError.gameObject, "messageText").gameObject.AddComponent<TextLocalization>().stringName = "InternetConnectionError";
        Child<TournamentPrizePopupController>(popups, "TournamentPrizePopupController", false);
    }
}
