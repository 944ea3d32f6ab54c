// The scenes, as the host declares them: for each, its root objects, the inspector values the code
// needs and which component each prefab field holds. Unset references are filled by the engine
// stand-in when the scene loads (DESIGN.md, "Scenes").
using HighLowGame;
using LongBackgammon;
using ShortBackgammon;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's object tree in code. Register maps scene names to builder methods. Each
/// builder creates named GameObjects with the components and children their fields expect,
/// assigning accessible fields directly and others by name through EngineHost.Set, which reaches
/// private serialized fields as well. Small helpers such as Child, Label, Tap, Prefab, Icon, Tabs
/// and Row make one named child at a time and nest freely. Configure must run before any request,
/// since it sets NetworkHelper's static paths. Objects made inactive get no Awake or Start until
/// code activates them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Points the game at the server at this address (the code names a fixed host).
    /// </summary>
    public static void Configure(string server)
    {
        // TrimEnd keeps a single slash: "srv/" and "srv" both give "srv/api/" here and
        // "srv/photos/" for avatars below.
        NetworkHelper.host = server.TrimEnd('/') + "/api/";
        NetworkHelper.avatarLoadPath = server.TrimEnd('/') + "/photos/";
    }

    public static void Register()
    {
        // Builders are passed, not called; each runs when its scene is loaded by that name.
        EngineHost.RegisterScene("menu", Menu);
        // The exit selector lets the builder wire the exit buttons to the controller it creates
        // itself.
        EngineHost.RegisterScene("ShortBackgammonGameScene", () => BackgammonGame<ShortBackgammonGameController>(3, c => c.ExitButtonAction));
        EngineHost.RegisterScene("LongBackgammonGameScene", () => BackgammonGame<LongBackgammonGameController>(2, c => c.ExitButtonAction));
        EngineHost.RegisterScene("HighLowGameScene", HighLow);
    }

    /// <summary>
    /// A null parent makes a scene root; the active flag is set last, after parenting.
    /// </summary>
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

    /// <summary>
    /// On an object active in the hierarchy, AddComponent runs Awake and OnEnable at once, before
    /// the caller assigns any field. Objects made inactive put that off until they are shown.
    /// </summary>
    private static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
    {
        return Child(parent, name, active).AddComponent<T>();
    }

    private static Text Label(GameObject parent, string name, string text, bool active = true)
    {
        // The object takes the given name; the text is set once the component exists.
        var label = Child<Text>(parent, name, active);
        label.text = text;
        return label;
    }

    /// <summary>
    /// A build-time listener, added alongside any listener the component adds in its own Start.
    /// </summary>
    private static Button Tap(GameObject parent, string name, UnityEngine.Events.UnityAction action, bool active = true)
    {
        var button = Child<Button>(parent, name, active);
        button.onClick.AddListener(action);
        return button;
    }

    // A prefab: its own avatar loaders, so that a row shows its own players' pictures.
    private static T Prefab<T>(GameObject prefabs, string name, params string[] avatarLoaders) where T : Component
    {
        // The root is a Button with T on the same object, which is how cell views here reach their
        // button through GetComponent. Under an inactive holder, the prefab itself never shows.
        var prefab = Child<Button>(prefabs, name).gameObject.AddComponent<T>();
        foreach (var field in avatarLoaders)
        {
            // Each name is both the child's name and the field it fills.
            EngineHost.Set(prefab, field, Child<AvatarLoader>(prefab.gameObject, field));
        }
        return prefab;
    }

    private static void Menu()
    {
        // Kept across scene loads (SingletonBehaviour): the broker connection and the user's data.
        var managers = Child(null, "Managers");
        // Resources.Load returns null for an absent asset, which leaves this field null.
        managers.AddComponent<AMQPConnectionManager>().AmqpConfigurationBundleConfing = (TextAsset)Resources.Load("amqp_configuration");
        managers.AddComponent<AMQPMessagesMainHandler>();
        managers.AddComponent<ConnectionProblemWindowManager>();
        managers.AddComponent<UserDataManager>();
        managers.AddComponent<TournamentLobbyMessagesHandler>();

        // The lobby handlers sit on their own root, apart from the kept managers.
        var lobby = Child(null, "Lobby");
        lobby.AddComponent<UserEnterController>();
        lobby.AddComponent<ReconnectMessagesHandler>();
        lobby.AddComponent<RalvevexLobbyMessagesHandler>();
        lobby.AddComponent<ShortBackgammonLobbyMessageHandler>();
        lobby.AddComponent<LongBackgammonLobbyMessageHandler>();

        var canvas = Child(null, "Canvas");
        // Created inactive, so it stays out of sight until LoadingOverlay.Show activates it.
        canvas.AddComponent<MainMenuController>().loadingOverlay = Child<LoadingOverlay>(canvas, "loadingOverlay", false);
        canvas.AddComponent<MenuPopupsController>();
        var loader = canvas.AddComponent<ScreensScenesLoader>();
        loader.allScenesLoaded = new UnityEngine.Events.UnityEvent();
        // The login check is chained to the loader's event, so it runs when all screen scenes
        // report loaded.
        loader.allScenesLoaded.AddListener(canvas.AddComponent<UserLoginChecker>().CheckUserLogin);

        var login = Child<LoginScreenController>(canvas, "LoginScreen", false);
        login.mobileFormatsJson = (TextAsset)Resources.Load("mobile_formats");
        login.mobileFormatsJsonEng = (TextAsset)Resources.Load("mobile_formats_eng");
        // The item template is an inactive Button child with CountrySelectionItem, given to the
        // list by field name.
        var countries = Child<CountrySelectionList>(login.gameObject, "CountrySelectionList");
        var item = Child<Button>(countries.gameObject, "itemPrefab", false).gameObject.AddComponent<CountrySelectionItem>();
        EngineHost.Set(countries, "itemPrefab", item);
        var registration = Child<FullRegistrationScreen>(login.gameObject, "FullRegistrationScreen");
        Child<MobileNumberField>(registration.gameObject, "MobileNumberField");
        registration.sendSmsButton = Child<Button>(registration.gameObject, "sendSmsButton");
        // Starts non-interactable and drawn at half alpha through its CanvasGroup.
        registration.sendSmsButton.interactable = false;
        registration.sendSmsButton.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
        // smsInput is an inactive container, so the code field and accept button inside it show
        // only with it.
        registration.smsInput = Child(registration.gameObject, "smsInput", false);
        registration.codeInputField = Child<InputField>(registration.smsInput, "codeInputField");
        registration.acceptCodeButton = Child<Button>(registration.smsInput, "acceptCodeButton");

        Child<SetLoginTimeScreen>(canvas, "SetLoginTimeScreen", false);
        var topPanel = Child<TopPanelScreen>(canvas, "TopPanelScreen", false);
        var bottomMenu = Child<MainBottomMenuScreen>(canvas, "MainBottomMenuScreen", false);
        Child<Button>(bottomMenu.gameObject, "storeButton").onClick.AddListener(bottomMenu.ShowStore);
        Tap(bottomMenu.gameObject, "clubsButton", bottomMenu.ShowClubs);
        var store = Child<Store>(canvas, "Store", false);
        var tabs = Child<TabsController>(store.gameObject, "Tabs");
        // Gold tab first, crystal tab second.
        EngineHost.Set(tabs, "tabs", new[] { Child(tabs.gameObject, "goldTab"), Child(tabs.gameObject, "crystalTab") });

        var popups = Child(canvas, "Popups");
        Child<InfoPopup>(popups, "InfoPopup", false);
        Child<ConfirmDialog>(popups, "ConfirmDialog", false);
        var connectionError = Child<InternetConnectionErrorPopup>(popups, "InternetConnectionErrorPopup", false);
        // The error text is given a localization key rather than a text.
        Child<Text>(connectionError.gameObject, "messageText").gameObject.AddComponent<TextLocalization>().stringName = "InternetConnectionError";
        Child<TournamentPrizePopupController>(popups, "TournamentPrizePopupController", false);
        // Order matters: Clubs creates the ClubController that MenuScreens later finds for the
        // club's game history, and TournamentHistory needs the bottom menu made above.
        Clubs(canvas, popups);
        TournamentHistory(canvas, bottomMenu);
        MenuScreens(canvas, popups, topPanel, bottomMenu, store);
    }

    // A backgammon game, short (game type 3) or long (2): its controller and handlers, the board with its
    // 24 points, and the popups of both board designs.
    private static void BackgammonGame<T>(int gameType, Func<T, UnityEngine.Events.UnityAction> exit) where T : BackgammonGameController
    {
        var game = Child(null, "Game");
        // The controller type picks the variant; T must derive from BackgammonGameController.
        var controller = game.AddComponent<T>();
        // Each handler is given the game type, so one set of classes serves both variants.
        game.AddComponent<BackgammonGameMessageHandler>().gameType = gameType;
        game.AddComponent<BackgammonPingMessageHandler>().gameType = gameType;
        game.AddComponent<BackgammonRngMessagesHandler>().gameType = gameType;
        Sounds(game);
        var canvas = Child(null, "Canvas");
        canvas.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        canvas.AddComponent<UIRaycaster>();
        var ui = canvas.AddComponent<UIController>();
        // Gives UIController a child timer for each of its TextTimer fields that is still null.
        OwnTimers(ui);
        // One RandomInput panel serves both the controller and the UI.
        controller.randomInput = ui.rndInput = RandomInputPanel(canvas);
        // Popups and spectator controls the UI shows when they are needed.
        ui.tPrizePopup = Child<TournamentPrizePopupController>(canvas, "tPrizePopup", false);
        // The in-game prize popup has backToMenu set to true; the menu's copy keeps its default.
        EngineHost.Set(ui.tPrizePopup, "backToMenu", true);
        ui.tWaitingPopup = Child<TournamentWaitingPopup>(canvas, "tWaitingPopup", false);
        EngineHost.Set(ui, "marsInfoPopup", Child<MarsInfoPopup>(canvas, "marsInfoPopup", false));
        // The notice ("No moves") and the time bank's "+ 20 sec" are texts that an animation
        // shows for a moment.
        var notification = Child<Text>(canvas, "notificationText");
        notification.gameObject.AddComponent<Animator>();
        EngineHost.Set(ui, "notificationText", notification);
        // Dropping "Text" names the animator object: topPlayerTimeBankAnimationTextNew lives under
        // topPlayerTimeBankAnimationNew, and a child Text named text fills the field.
        foreach (var field in new[] { "topPlayerTimeBankAnimationText", "topPlayerTimeBankAnimationTextNew", "bottomPlayerTimeBankAnimationText", "bottomPlayerTimeBankAnimationTextNew" })
        {
            var animation = Child<Animator>(canvas, field.Replace("Text", ""));
            EngineHost.Set(ui, field, Child<Text>(animation.gameObject, "text"));
        }
        var popups = Child<GamePopupController>(canvas, "Popups");
        ui.gamePopupController = popups;
        // With no names given, every public GameObject or component array on the popup controller
        // is filled.
        BothDesigns(popups);
        // The wooden give-up dialog's statuses: one a loss factor (x1, x2, x3), each showing its word.
        popups.giveUpPopupStatuses = new GameObject[3];
        // Needs BothDesigns first: giveUpConfirmDialogs[1] is the same object as [0]. Factor 2,
        // for instance, makes an inactive status2 labelled x2 in slot 1.
        for (int factor = 1; factor <= 3; factor++)
        {
            popups.giveUpPopupStatuses[factor - 1] = Child(popups.giveUpConfirmDialogs[1].gameObject, "status" + factor, false);
            Label(popups.giveUpPopupStatuses[factor - 1], "label", "x" + factor);
        }
        // The slider of a roll is in its overlay, which shows and hides with it (and a double hides).
        var overlay = Child(popups.gameObject, "randomSliderOverlay", false);
        var slider = Child<RandomSlider>(overlay, "randomSlider");
        slider.randomSliderOverlayGO = overlay;
        // One slider serves both designs and both controller fields.
        popups.randomSliders = new[] { slider, slider };
        controller.randomSliderOld = controller.randomSliderNew = slider;
        var boards = Child<BoardsController>(canvas, "Boards");
        ui.boardsController = boards;
        boards.sbGameController = controller as ShortBackgammonGameController;
        // The as casts leave the other variant's field null, and EngineHost.Leave is given that
        // field's name.
        boards.lbGameController = controller as LongBackgammonGameController;
        EngineHost.Leave(boards, gameType == 3 ? "lbGameController" : "sbGameController");
        // Only the three dice-position arrays are filled; the other arrays of BoardsController are
        // untouched.
        BothDesigns(boards, "topPlayerDicePositions", "bottomPlayerDicePositions", "middlePlayerDicePositions");
        // Info panels in design order: index 0 is the old board and 1 is the new one.
        boards.infoPanels = new System.Collections.Generic.List<GameObject> { Child<OldBoardInfo>(boards.gameObject, "OldBoardInfo").gameObject, Child<NewBoardInfo>(boards.gameObject, "NewBoardInfo").gameObject };
        var menu = boards.ingameMenu = Child<IngameMenu>(canvas, "IngameMenu", false);
        var rngInput = Child<CanvasGroup>(menu.gameObject, "rngInput").gameObject.AddComponent<Toggle>();
        rngInput.gameObject.AddComponent<CanvasGroup>();
        EngineHost.Set(menu, "rngInputToggle", rngInput);
        // Both design slots hold the same menu object.
        popups.inGameMenus = new[] { menu.gameObject, menu.gameObject };
        menu.exitButton = Child<Button>(menu.gameObject, "exitButton");
        // The exit button calls the callback picked in Register.
        menu.exitButton.onClick.AddListener(exit(controller));
        // The menu's board choices switch the board design.
        menu.oldBoard = Child<Toggle>(menu.gameObject, "oldBoard");
        // isOn is ignored, so turning either toggle on or off selects its design: 0 for old, 1 for
        // new.
        menu.oldBoard.onValueChanged.AddListener(isOn => boards.SetBoardView(0));
        menu.newBoard = Child<Toggle>(menu.gameObject, "newBoard");
        menu.newBoard.onValueChanged.AddListener(isOn => boards.SetBoardView(1));
        // One Board is shared by the boards controller and the game controller.
        boards.board = controller.board = Board(boards.gameObject);
        // The buttons the scene wires to the controller, each with its label.
        var buttons = new (string field, UnityEngine.Events.UnityAction action)[]
        {
            ("undoButton", controller.UndoButtonAction), ("menuButton", controller.MenuButtonAction), ("menuButtonNew", controller.MenuButtonAction),
            ("doublingButton", null), ("doublingButtonNew", null), ("bottomPlayerTimeBankButton", controller.TimeBankButtonAction),
            ("bottomPlayerTimeBankButtonNew", controller.TimeBankButtonAction), ("ExitButtonSpectatorNew", exit(controller)),
        };
        foreach (var (field, action) in buttons)
        {
            // A time bank button shows and hides with its own container, hidden until the game shows it.
            var button = Child<Button>(field.StartsWith("bottomPlayerTimeBank") ? Child(canvas, field + "Container", false) : canvas, field, field != "ExitButtonSpectatorNew");
            Child<Text>(button.gameObject, "label");
            // Doubling buttons get their own Canvas and start non-interactable.
            if (field.StartsWith("doublingButton"))
            {
                // Closed until the game opens it before the player's own roll.
                button.gameObject.AddComponent<Canvas>();
                button.interactable = false;
            }
            // A null action leaves the button without a build-time listener.
            if (action != null)
            {
                button.onClick.AddListener(action);
            }
            // Every button reaches UIController by its field name, so each name here must match a
            // field there.
            EngineHost.Set(ui, field, button);
        }
        // A timer is its fill image, with its seconds on it; a stopped TextTimer hides it.
        foreach (var field in new[] { "topTimerGameObject", "bottomTimerGameObject", "topTimerGameObjectNew", "bottomTimerGameObjectNew" })
        {
            // The field holds the object with the Image, and its child Text is named time.
            var timer = Child<Image>(canvas, field).gameObject;
            Child<Text>(timer, "time");
            EngineHost.Set(ui, field, timer);
        }
        // Four dice, each created inactive with six faces, under the Dice object.
        var dice = controller.diceController = Child<ShortBackgammonDiceController>(boards.gameObject, "Dice");
        foreach (var field in new[] { "dice1", "dice2", "dice3", "dice4" })
        {
            EngineHost.Set(dice, field, Die(dice.gameObject, field, false));
        }
        // The doubling cube, inactive, with faces 2 to 64 in the order Faces pairs with its turns.
        ui.doubleDice = Faces(Child<DoubleDice>(boards.gameObject, "doubleDice", false), "2", "4", "8", "16", "32", "64");
    }

    // The random input shows and hides with its own panel. Its keyboard has its digit keys; with no
    // animator, its hide closes its panel.
    private static RandomInput RandomInputPanel(GameObject canvas)
    {
        // The panel is created inactive and the input active inside it, so the input shows when
        // the panel does.
        var input = Child<RandomInput>(Child(canvas, "randomInputPanel", false), "randomInput");
        input.keyboard = Child<Keyboard>(input.gameObject, "keyboard");
        for (int digit = 0; digit < 10; digit++)
        {
            // One key per digit: key7, for instance, carries smallSign "7".
            Child<Button>(input.keyboard.gameObject, "key" + digit).gameObject.AddComponent<KeyboardButton>().smallSign = digit.ToString();
        }
        EngineHost.Leave(input, "animator");
        return input;
    }

    // The HighLow game (game type 1): its controller and handlers, the two seats with their names,
    // money, dice and timers, the rate slider, the bet buttons, the game's buttons and the popups.
    private static void HighLow()
    {
        var game = Child(null, "Game");
        var controller = game.AddComponent<HighLowGame.GameController>();
        game.AddComponent<GameMessagesHandler>();
        game.AddComponent<PingMessageHandler>();
        game.AddComponent<RngMessagesHandler>();
        Sounds(game);
        var canvas = Child(null, "Canvas");
        canvas.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        var ui = canvas.AddComponent<HighLowGame.UIController>();
        // Controller and UI are linked both ways before anything else is built.
        controller.ui = ui;
        ui.gameController = controller;
        foreach (var seat in new[] { "first", "second" })
        {
            // A seat's money is a text that counts to its new amount.
            var money = Label(canvas, seat + "PlayerMoneyText", "0");
            // Each seat's fields are named from its prefix, for example firstPlayerMoneyText,
            // firstPlayerMoneyAnimation and firstPlayerDiceController.
            var animation = money.gameObject.AddComponent<MoneyChangedAnimation>();
            EngineHost.Set(animation, "moneyText", money);
            EngineHost.Set(ui, seat + "PlayerMoneyText", money);
            EngineHost.Set(ui, seat + "PlayerMoneyAnimation", animation);
            var dice = Child<DiceController>(canvas, seat + "PlayerDiceController");
            foreach (var field in new[] { "dice1", "dice2" })
            {
                // These dice are created active, unlike the backgammon game's.
                EngineHost.Set(dice, field, Die(dice.gameObject, field, true));
            }
            EngineHost.Set(controller, seat + "PlayerDiceController", dice);
        }
        // The roll's slider is in its overlay, which its hide animation closes.
        var overlay = Child<RandomSliderOverlay>(canvas, "randomSliderOverlay", false);
        var slider = Child<RandomSlider>(overlay.gameObject, "randomSlider");
        slider.randomSliderOverlayGO = overlay.gameObject;
        // The animator sits on the overlay, not on the slider.
        slider.animator = overlay.gameObject.AddComponent<Animator>();
        EngineHost.AnimationEvent(slider.animator, "show", false, "OnHideAnimationEnd");
        EngineHost.Set(controller, "randomSlider", slider);
        // The same RandomInputPanel builder as the backgammon game uses.
        EngineHost.Set(controller, "randomInput", RandomInputPanel(canvas));
        // Each popup starts hidden and is closed by the end of its hide animation; a popup that is
        // only an object shows its name.
        foreach (var field in typeof(HighLowGame.UIController).GetFields())
        {
            if (typeof(Popup).IsAssignableFrom(field.FieldType))
            {
                // opponentDisconnectedPopup gets the OpponentDisconnectedPopup subclass instead of
                // its declared type.
                var type = field.Name == "opponentDisconnectedPopup" ? typeof(OpponentDisconnectedPopup) : field.FieldType;
                var popup = (Popup)Child(canvas, field.Name, false).AddComponent(type);
                if (type == typeof(Popup))
                {
                    Label(popup.gameObject, "label", field.Name);
                }
                if (popup is GameOverPopup)
                {
                    // The game-over message is the popup's first text.
                    Label(popup.gameObject, "message", "");
                }
                EngineHost.AnimationEvent(popup.GetComponent<Animator>(), "show", false, "OnHideAnimationEnd");
                // OwnTimers runs before the field is set, so each popup's countdown is its own.
                field.SetValue(ui, OwnTimers(popup));
            }
        }
        // The bet buttons carry the groups that open and close them when a bet is affordable.
        ui.hiButton = Child<Button>(canvas, "hiButton");
        ui.loButton = Child<Button>(canvas, "loButton");
        // The canvas groups sit on the buttons' own objects.
        EngineHost.Set(controller, "highButtonCanvasGroup", ui.hiButton.gameObject.AddComponent<CanvasGroup>());
        EngineHost.Set(controller, "lowButtonCanvasGroup", ui.loButton.gameObject.AddComponent<CanvasGroup>());
        // The rate slider is its own slider, so the end of a drag reaches it.
        ui.rateSlider = Child<RateSlider>(canvas, "rateSlider");
        // The Slider shares the RateSlider's object.
        EngineHost.Set(ui.rateSlider, "slider", ui.rateSlider.gameObject.AddComponent<Slider>());
        foreach (var field in new[] { "minusButton", "plusButton" })
        {
            // Minus and plus are HoldButtons on Image objects inside the rate slider.
            EngineHost.Set(ui.rateSlider, field, Child<Image>(ui.rateSlider.gameObject, field).gameObject.AddComponent<HoldButton>());
        }
        var notification = ui.topNotification = Child<TopNotification>(canvas, "topNotification", false);
        EngineHost.AnimationEvent(notification.gameObject.AddComponent<Animator>(), "show", false, "OnHideAnimationEnd");
        ui.tWaitingPopup = Child<TournamentWaitingPopup>(canvas, "tWaitingPopup", false);
        // Needs the popup loop above, which created gameOverPopup.
        ui.gameOverPopup.revengeButton = Tap(ui.gameOverPopup.gameObject, "revengeButton", controller.RevengeRequest);
        ui.gameOverPopup.exitButton = Tap(ui.gameOverPopup.gameObject, "exitButton", controller.ExitToMenu);
        foreach (var info in new[] { "firstPlayerInfo", "secondPlayerInfo" })
        {
            var panel = Child<GameoverPopupUserInfo>(ui.gameOverPopup.gameObject, info);
            panel.gameOverPopup = ui.gameOverPopup;
            // True for firstPlayerInfo, false for secondPlayerInfo.
            panel.firstField = info == "firstPlayerInfo";
            foreach (var field in new[] { "playerBalance", "playerBalanceDelta" })
            {
                var text = Label(panel.gameObject, field, "0");
                // Each balance and delta text has its own MoneyChangedAnimation.
                EngineHost.Set(text.gameObject.AddComponent<MoneyChangedAnimation>(), "moneyText", text);
                EngineHost.Set(panel, field, text);
            }
            EngineHost.Set(ui.gameOverPopup, info, panel);
        }
        Child<Button>(canvas, "exitGameButton").gameObject.AddComponent<ExitGameButton>();
        Child<Button>(canvas, "addMoneyButton").gameObject.AddComponent<AddMoneyButton>();
        var options = Child<HighLowGameOptionsScreen>(canvas, "HighLowGameOptionsScreen", false);
        EngineHost.AnimationEvent(options.GetComponent<Animator>(), "show", false, "OnHideAnimationEnd");
        // The random input's toggle is in a row of its own, which shows only with its purchase.
        var rngInput = Child<Toggle>(Child(options.gameObject, "rngInputRow"), "rngInputToggle");
        rngInput.gameObject.AddComponent<CanvasGroup>();
        EngineHost.Set(options, "rngInputToggle", rngInput);
        // The options screen opens from optionsButton and closes from its own closeButton.
        Tap(canvas, "optionsButton", options.Show);
        Tap(options.gameObject, "closeButton", options.Hide);
        // Runs last and fills only TextTimer fields that are still null, so no timer set above is
        // replaced.
        OwnTimers(controller);
    }

    // Each array of one component a board design gets one object, which serves both designs.
    private static void BothDesigns(Component owner, params string[] fields)
    {
        foreach (var field in owner.GetType().GetFields())
        {
            // Null for a non-array field; the IsArray test that comes first keeps those fields
            // out.
            var element = field.FieldType.GetElementType();
            // With no names, every public qualifying array is filled; with names, only the listed
            // ones, such as the three dice-position arrays of BoardsController.
            if ((fields.Length == 0 || Array.IndexOf(fields, field.Name) >= 0) && field.FieldType.IsArray && (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element)))
            {
                // One inactive child, named after the field.
                var child = Child(owner.gameObject, field.Name, false);
                object value = child;
                if (element == typeof(GameObject))
                {
                    // A popup that is only an object shows its name in place of its text.
                    Label(child, "label", field.Name);
                }
                else
                {
                    // A component array gets that component on the child, with timers of its own.
                    value = OwnTimers(child.AddComponent(element));
                }
                // Two slots holding one object, so design 0 and design 1 reach the same thing.
                var both = Array.CreateInstance(element, 2);
                both.SetValue(value, 0);
                both.SetValue(value, 1);
                field.SetValue(owner, both);
            }
        }
    }

    // Each timer of a component is its own: a dialog's countdown is not the move timer.
    private static Component OwnTimers(Component owner)
    {
        // Walks from the component's type up to, but not including, MonoBehaviour. DeclaredOnly
        // shows each level's own fields once, private ones too.
        for (var type = owner.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // Each null TextTimer field gets a child named after the field, with a component
                // of the field's exact type; fields already assigned are kept.
                if (typeof(TextTimer).IsAssignableFrom(field.FieldType) && field.GetValue(owner) == null)
                {
                    field.SetValue(owner, Child(owner.gameObject, field.Name).AddComponent(field.FieldType));
                }
            }
        }
        // Returns its argument, so a call can sit inside an assignment.
        return owner;
    }

    private static Board Board(GameObject parent)
    {
        var board = Child<Board>(parent, "Board");
        var points = Child(board.gameObject, "points");
        var cells = new GameObject[24];
        for (int i = 0; i < 24; i++)
        {
            // D2 pads to two digits: i = 0 gives cell01 and i = 23 gives cell24.
            cells[i] = Cell<CellView>(points, "cell" + (i + 1).ToString("D2")).gameObject;
        }
        // Each point is a part. The long game's second player sees the board turned by half, with
        // its own head where the first player sees the first head.
        EngineHost.Set(board, "firstPlayerParts", cells);
        // Skip(12) followed by Take(12) makes secondPlayerParts[0] cell13 and
        // secondPlayerParts[12] cell01.
        EngineHost.Set(board, "secondPlayerParts", cells.Skip(12).Concat(cells.Take(12)).ToArray());
        EngineHost.Set(board, "topBar", Cell<BoardBarView>(board.gameObject, "topBar"));
        EngineHost.Set(board, "bottomBar", Cell<BoardBarView>(board.gameObject, "bottomBar"));
        // The prefabs sit under an inactive holder, so they never show themselves.
        var prefabs = Child(board.gameObject, "Prefabs", false);
        var chip = Child<Image>(prefabs, "chip").gameObject.AddComponent<ChipView>();
        EngineHost.Set(chip, "image", chip.GetComponent<Image>());
        // The selection mark starts inactive.
        EngineHost.Set(chip, "selection", Label(chip.gameObject, "selection", "selected", false).gameObject);
        foreach (var field in new[] { "whiteChip", "whiteChipNew" })
        {
            // The old and new design sprite fields get equal sprites.
            EngineHost.Set(chip, field, Sprite("white"));
        }
        foreach (var field in new[] { "blackChip", "blackChipNew" })
        {
            EngineHost.Set(chip, field, Sprite("black"));
        }
        EngineHost.Set(board, "chipPrefab", chip);
        // The trays of borne-off chips: a tap on a tray bears the selected chip off there, its
        // highlight shows when that is a target, and a chip image shows for each chip borne off.
        foreach (var field in new[] { "topDiscardChips", "bottomDiscardChips", "topDiscardChipsNew", "bottomDiscardChipsNew" })
        {
            var tray = Child<Image>(board.gameObject, field).gameObject.AddComponent<DiscardedChips>();
            var highlight = Child<Image>(tray.gameObject, "highlightImage", false);
            highlight.sprite = Sprite("target");
            EngineHost.Set(tray, "highlightImage", highlight.gameObject);
            var images = Child<RectTransform>(tray.gameObject, "images");
            for (int i = 0; i < 15; i++)
            {
                // Fifteen images, one for each chip a backgammon player has, all at alpha 0 until
                // shown.
                Child<Image>(images.gameObject, "chip").color = new Color(1f, 1f, 1f, 0f);
            }
            EngineHost.Set(tray, "images", images);
            EngineHost.Set(tray, "whiteChip", Sprite("white"));
            EngineHost.Set(tray, "blackChip", Sprite("black"));
            EngineHost.Set(board, field, tray);
        }
        return board;
    }

    // A point (or a bar): its highlight triangle, the circle of a possible move and its chip count.
    private static T Cell<T>(GameObject parent, string name) where T : CellView
    {
        var cell = Child<Image>(parent, name).gameObject.AddComponent<T>();
        var triangle = cell.triangle = Child<Image>(cell.gameObject, "triangle").gameObject;
        triangle.GetComponent<Image>().sprite = Sprite("target");
        // Disabled until the point is highlighted.
        triangle.GetComponent<Image>().enabled = false;
        triangle.AddComponent<Animator>();
        // The count badge starts inactive, and its child Text fills chipsCountText.
        var count = Child<Image>(cell.gameObject, "chipsCount", false);
        EngineHost.Set(cell, "chipsCountText", Child<Text>(count.gameObject, "text"));
        foreach (var circle in new[] { "circle", "circle2" })
        {
            var image = Child<Image>(cell.gameObject, circle);
            image.sprite = Sprite("movable");
            // Both circles start disabled.
            image.enabled = false;
            EngineHost.Set(cell, circle, image);
        }
        return cell;
    }

    // The game's sounds: silent clips of the names and lengths the code plays; nothing is heard.
    private static void Sounds(GameObject parent)
    {
        var sounds = Child(parent, "Sounds");
        foreach (var name in new[] { "lose", "money", "soundConfetti", "timer-almost-end", "timer-begin", "wrongChip", "xylophone_affirm", "onbar1", "onbar2", "onbar3", "onbar4", "highLowWin", "highLowLose" })
        {
            // 44100 samples at 44100 Hz, mono and not streamed, make one second of silence per
            // clip.
            Child<AudioSource>(sounds, name).clip = AudioClip.Create(name, 44100, 1, 44100, false);
        }
        var sheduler = sounds.AddComponent<SoundSheduler>();
        foreach (var source in new[] { "diceSource", "chipDiscardSource", "timerExpireSource", "gong" })
        {
            var audio = Child<AudioSource>(sounds, source);
            audio.clip = AudioClip.Create(source, 44100, 1, 44100, false);
            EngineHost.Set(sheduler, source, audio);
        }
        // 15 * 44100 samples at 44100 Hz is 15 s; the discard clip below is 10 s and the expire
        // clip 1 s.
        EngineHost.Set(sheduler, "diceClip", AudioClip.Create("dice", 15 * 44100, 1, 44100, false));
        EngineHost.Set(sheduler, "chipDiscardClip", AudioClip.Create("chipDiscard", 10 * 44100, 1, 44100, false));
        EngineHost.Set(sheduler, "timerExpireClip", AudioClip.Create("timerExpire", 44100, 1, 44100, false));
    }

    // A die: its six faces, and the materials it is drawn with, opaque or transparent.
    private static Dice Die(GameObject parent, string name, bool active)
    {
        var die = Faces(Child<Dice>(parent, name, active), "1", "2", "3", "4", "5", "6");
        // Found in the model that Faces has just created; true finds it even while the die is
        // inactive.
        EngineHost.Set(die, "diceMesh", die.GetComponentInChildren<MeshRenderer>(true));
        // Two materials in each set.
        EngineHost.Set(die, "defaultMaterials", new[] { new Material(), new Material() });
        EngineHost.Set(die, "transparentMaterials", new[] { new Material(), new Material() });
        return die;
    }

    // A die or the doubling cube: its model, whose faces are children placed along their outward
    // directions, and for each face the turn that shows it to the camera.
    private static T Faces<T>(T die, params string[] faces) where T : Component
    {
        var model = Child<MeshRenderer>(die.gameObject, "model");
        // Index i pairs face i with a position and a turn: the first face sits at (0, 0, -1) with
        // no turn, and the sixth at (0, 0, 1) turned 180 degrees about y. More than six faces
        // would index past these arrays.
        var directions = new[] { new Vector3(0, 0, -1), new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1) };
        var turns = new[] { Quaternion.Euler(0, 0, 0), Quaternion.Euler(-90, 0, 0), Quaternion.Euler(0, 90, 0), Quaternion.Euler(0, -90, 0), Quaternion.Euler(90, 0, 0), Quaternion.Euler(0, 180, 0) };
        for (int i = 0; i < faces.Length; i++)
        {
            Child(model.gameObject, faces[i]).transform.localPosition = directions[i];
        }
        // All six turns are set, whatever the number of faces.
        EngineHost.Set(die, "rotations", new System.Collections.Generic.List<Quaternion>(turns));
        EngineHost.Set(die, "dice", model.transform);
        die.gameObject.AddComponent<Animator>();
        return die;
    }

    private static Sprite Sprite(string name)
    {
        // Each call makes a new 1x1 texture and sprite, so two sprites with one name are still
        // different objects.
        var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    // The clubs screen, the club panel with the game-type picker and the games lobby, and their popups.
    private static void Clubs(GameObject canvas, GameObject popups)
    {
        // One inactive holder for this method's prefabs, also handed to Tournaments and
        // ClubInside.
        var prefabs = Child(canvas, "Prefabs", false);
        var clubs = Child<ClubsScreenController>(canvas, "ClubsScreen", false);
        clubs.hideObjects = new GameObject[0];
        clubs.clubsScroll = Child(clubs.gameObject, "clubsScroll");
        clubs.content = Child<RectTransform>(clubs.clubsScroll, "content");
        // A club row with its avatar and three icons shown as words.
        var clubItem = Prefab<ClubUIView>(prefabs, "clubItem", "avatarLoader");
        Icon(clubItem, "userStateIcon", "member");
        Icon(clubItem, "agentIconIcon", "agent");
        Icon(clubItem, "createIconIcon", "creator");
        clubs.prefabClubItem = (RectTransform)clubItem.transform;
        // The list's ClubInfo; the club panel gets its own below.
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

        // The club panel starts inactive under the clubs screen.
        var club = Child<ClubController>(clubs.gameObject, "panelClub", false);
        clubs.panelClub = club.gameObject;
        club.gameObject.AddComponent<ClubMenuButtonsController>();
        Tap(club.gameObject, "backButton", clubs.Back);
        club.clubInfo = ClubInfo(club.gameObject);
        club.avatarLoader = Child<AvatarLoader>(club.gameObject, "avatar");
        var types = Child<GamesTypesList>(club.gameObject, "GamesTypesList", false);
        // Each button is wired to a clubs-screen method and also given to GamesTypesList by field
        // name.
        EngineHost.Set(types, "backgammonGameButton", Tap(types.gameObject, "backgammonGameButton", clubs.ShowBackgammonGames));
        EngineHost.Set(types, "shortBackgammonGameButton", Tap(types.gameObject, "shortBackgammonGameButton", clubs.ShowShortBackgammonGames));
        EngineHost.Set(types, "ralvevexGameButton", Tap(types.gameObject, "ralvevexGameButton", clubs.ShowRalvevexGames));
        EngineHost.Set(types, "tournamentLobbyButton", Tap(types.gameObject, "tournamentLobbyButton", clubs.ShowTournamentHall));
        // Both fields get the same object.
        clubs.gameTypesList = clubs.GamesTypesList = types.gameObject;
        var lobby = Child<GamesLobbyList>(club.gameObject, "Games", false);
        clubs.gamesList = clubs.GamesList = lobby.gameObject;
        club.tournamentHall = clubs.TournamentHall = Child(club.gameObject, "TournamentHallContainer", false);
        club.tournamentLobby = Child(club.gameObject, "TournamentLobby", false);
        clubs.Replenishment = Child<Replenishment>(club.gameObject, "Replenishment", false).gameObject;
        clubs.CashTransfers = Child<CashTransferHistoryController>(club.gameObject, "CashTransfers", false).gameObject;
        clubs.CashCommision = Child<CashCommissionHistoryController>(club.gameObject, "CashCommision", false).gameObject;
        clubs.Manage = Child<ManageClub>(club.gameObject, "Manage", false).gameObject;
        // This file calls ShowInClubScreen with object names such as Messages, Manage, History,
        // OperationHistory and the lobby's TournamentLobby, so these names are part of the wiring.
        // ClubInside and History append more screens later.
        club.inClubScreens = new[] { types.gameObject, lobby.gameObject, club.tournamentHall, club.tournamentLobby, clubs.Replenishment, clubs.CashTransfers, clubs.CashCommision, clubs.Manage };
        // Needs tournamentHall and tournamentLobby set above; ClubInside needs prefabClubItem and
        // Manage.
        Tournaments(club, prefabs, popups);
        ClubInside(clubs, club, prefabs, popups);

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
        // Only the create button is listed in objects.
        lobby.objects = new[] { lobby.createGameButton.gameObject };
        var highLow = Child<RalvevexGamesList>(lobby.gameObject, "RalvevexGamesList", false);
        // HighLow rows carry two avatar loaders, one per player.
        highLow.roomListItemPrefab = Prefab<RalvevexGamesListItem>(prefabs, "highLowGame", "avatarLoader", "opponentAvatarLoader").gameObject;
        highLow.roomListGameInProcessPrefab = Prefab<RalvevexGamesListItem>(prefabs, "highLowGameInProcess", "avatarLoader", "opponentAvatarLoader").gameObject;
        var longList = Child<LongBackgammonGamesList>(lobby.gameObject, "LongBackgammonGamesList", false);
        var shortList = Child<ShortBackgammonGamesList>(lobby.gameObject, "ShortBackgammonGamesList", false);
        // The long and short lists share the same two row prefabs.
        shortList.roomListItemPrefab = longList.roomListItemPrefab = BackgammonRow(prefabs, "backgammonGame");
        shortList.roomListGameInProcessPrefab = longList.roomListGameInProcessPrefab = BackgammonRow(prefabs, "backgammonGameInProcess");
        lobby.gamesLists = new GamesList[] { highLow, longList, shortList };

        // Each type's create popup and filter, in the lobby's order.
        var createHighLow = Child<CreateGameHighLowPopup>(popups, "CreateGameHighLowPopup", false);
        var createLong = Child<CreateGameLongBackgammonPopup>(popups, "CreateGameLongBackgammonPopup", false);
        var createShort = Child<CreateGameShortBackgammonPopup>(popups, "CreateGameShortBackgammonPopup", false);
        createShort.doublingToggle = Child<Toggle>(createShort.gameObject, "doublingToggle");
        createShort.doublingToggle.onValueChanged.AddListener(createShort.OnDoublingToggleChange);
        // toggles2 holds the doubling options and starts inactive.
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
            // Every create popup gets a currency toggle; only the short one also keeps its button
            // in a field of its own.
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
            // Each popup must derive from PopupComponent for this cast.
            Tap(popup.gameObject, "closeButton", ((PopupComponent)popup).Hide);
        }
        lobby.createGamePopups = new PopupComponent[] { createHighLow, createLong, createShort };
        var filter = Child<GamesFilter>(popups, "GamesFilter", false);
        filter.shortBackgammon = true;
        var shortFilter = Child<ShortBackgammonGamesFilter>(popups, "ShortBackgammonGamesFilter", false);
        CycleButtons(filter.gameObject, filter.ChangeProschetFrom, filter.ChangeProschetTo, filter.ChangePointCountMin, filter.ChangePointCountMax);
        CycleButtons(shortFilter.gameObject, shortFilter.ChangeProschetFrom, shortFilter.ChangeProschetTo, shortFilter.ChangePointCountMin, shortFilter.ChangePointCountMax);
        // Slot 0, for HighLow, has no filter.
        lobby.filterPopups = new PopupComponent[] { null, filter, shortFilter };
        Child<JoinGamePopup>(popups, "JoinGamePopup", false);
    }

    // The club's tournament hall and lobby (info, structure with a tour's games, reward), and the
    // registration popup.
    private static void Tournaments(ClubController club, GameObject prefabs, GameObject popups)
    {
        // Added to an inactive object, so TournamentHallList's Awake, and with it the search for
        // the lobby handler, waits until the hall is first shown.
        var hall = club.tournamentHall.AddComponent<TournamentHallList>();
        EngineHost.Set(hall, "rowPrefab", Row(prefabs, "tournamentRow"));
        var lobby = club.tournamentLobby.AddComponent<TournamentLobbyController>();
        EngineHost.Set(hall, "lobby", lobby);
        var button = Child<Button>(club.tournamentLobby, "registrationButton", false);
        EngineHost.Set(lobby, "registrationButton", button);
        EngineHost.Set(lobby, "registrationButtonText", Child<Text>(button.gameObject, "label"));
        Icon(lobby, "diamondButtonReg", "diamonds");
        EngineHost.Set(lobby, "loadingIndicator", Label(club.tournamentLobby, "loadingIndicator", "Loading...", false).gameObject);
        EngineHost.Set(lobby, "tabsController", Tabs(club.tournamentLobby, "infoTab", "structureTab", "rewardTab"));
        EngineHost.Set(lobby, "tabsTexts", new GameObject[0]);
        var info = Child<TournamentLobbyInfo>(club.tournamentLobby, "info");
        // The info view starts active; structure, reward and tour start inactive.
        var structure = Child<TournamentLobbyStructure>(club.tournamentLobby, "structure", false);
        var reward = Child<TournamentLobbyReward>(club.tournamentLobby, "reward", false);
        var tour = Child<TournamentTourStructure>(club.tournamentLobby, "tour", false);
        foreach (var view in new Component[] { info, structure, reward })
        {
            EngineHost.Set(view, "lobby", lobby);
        }
        EngineHost.Set(lobby, "lobbyInfo", info);
        EngineHost.Set(lobby, "lobbyStructure", structure);
        EngineHost.Set(lobby, "lobbyReward", reward);
        // tourStrucure is spelled as the controller's field is.
        EngineHost.Set(lobby, "tourStrucure", tour);
        EngineHost.Set(structure, "tourStructure", tour);
        EngineHost.Set(structure, "rowPrefab", Row(prefabs, "tourRow"));
        EngineHost.Set(tour, "rowPrefab", Row(prefabs, "matchRow"));
        // The reward row is a plain Text, not a Button row.
        EngineHost.Set(reward, "rowPrefab", Label(prefabs, "rewardRow", ""));
        Child<TournamentRegistrationPopup>(popups, "TournamentRegistrationPopup", false);
    }

    // A list row: a button with its label.
    private static Button Row(GameObject prefabs, string name)
    {
        var row = Child<Button>(prefabs, name);
        Child<Text>(row.gameObject, "label");
        return row;
    }

    // The tournament history, opened from the bottom menu: the tournaments played, then the games of one.
    private static void TournamentHistory(GameObject canvas, MainBottomMenuScreen bottomMenu)
    {
        var prefabs = Child(canvas, "HistoryPrefabs", false);
        var history = Child<TournamentHistoryController>(canvas, "TournamentHistory", false);
        history.scroller = Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(history.gameObject, "tournaments");
        // Opening from the bottom menu simply activates the history.
        Tap(bottomMenu.gameObject, "tournamentHistoryButton", () => history.gameObject.SetActive(true));
        Tap(history.gameObject, "closeButton", () => history.gameObject.SetActive(false));
        var item = Prefab<TournamentHistoryItem>(prefabs, "tournamentHistoryItem");
        EngineHost.Set(item, "button", item.GetComponent<Button>());
        EngineHost.Set(history, "cellViewPrefab", item);
        EngineHost.Set(history, "loadingIndicator", Label(history.gameObject, "loadingIndicator", "Loading...", false).gameObject);
        EngineHost.Set(history, "textNoHistory", Label(history.gameObject, "textNoHistory", "No tournaments", false).gameObject);
        var games = history.tHistory = Child<TournamentHistoryGamesList>(canvas, "TournamentHistoryGames", false);
        var rng = history.tGameRngHistory = Child<TournamentGameRngHistory>(canvas, "TournamentGameRngHistory", false);
        EngineHost.Set(games, "tGameRngHistory", rng);
        // The game row is a plain child, not a Button prefab.
        EngineHost.Set(games, "itemPrefab", Child<TournamentGameHistoryItem>(prefabs, "tournamentGame").gameObject);
        EngineHost.Set(games, "loadingIndicator", Label(games.gameObject, "loadingIndicator", "Loading...", false).gameObject);
        // Closing the games list brings the tournament list back.
        Tap(games.gameObject, "closeButton", () => { games.gameObject.SetActive(false); history.gameObject.SetActive(true); });
    }

    // Inside a club: its menu with the unread messages' badge, the message board and its form.
    private static void ClubInside(ClubsScreenController clubs, ClubController club, GameObject prefabs, GameObject popups)
    {
        // Needs the club row prefab from Clubs.
        var clubItem = clubs.prefabClubItem.GetComponent<ClubUIView>();
        clubItem.unreadMessagesBadge = UnreadBadge(clubItem.gameObject);
        var menu = Child<ClubMenu>(club.gameObject, "ClubMenu");
        // The badge sits on messagesButton, which opens the screen named Messages made below.
        EngineHost.Set(menu, "unreadedMessagesBadge", UnreadBadge(Tap(menu.gameObject, "messagesButton", () => club.ShowInClubScreen("Messages")).gameObject));
        var admin = new[] { Tap(menu.gameObject, "subclubsButton", () => club.ShowInClubScreen("Subclubs")).gameObject, Tap(menu.gameObject, "manageButton", () => club.ShowInClubScreen("Manage")).gameObject };
        EngineHost.Set(club.GetComponent<ClubMenuButtonsController>(), "adminButtons", admin);

        var panel = Child<MessagesPanel>(club.gameObject, "Messages", false);
        var list = panel.messagesList = Child<MessagesList>(panel.gameObject, "MessagesList");
        list.clubMenu = menu;
        list.scroller = Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(list.gameObject, "messages");
        var item = Prefab<MessagesListItem>(prefabs, "messageItem", "avatarLoader");
        // The cell's button is its root Button, to which MessagesListItem adds OnClick in Start.
        EngineHost.Set(item, "button", item.GetComponent<Button>());
        EngineHost.Set(item, "unreadMark", Label(item.gameObject, "unreadMark", "unread").gameObject);
        list.cellViewPrefab = item;
        list.textNoHistory = Label(list.gameObject, "textNoHistory", "No messages", false).gameObject;
        list.loadingIndicator = Label(list.gameObject, "loadingIndicator", "Loading...", false).gameObject;
        panel.messageContent = Child<MessageContent>(panel.gameObject, "MessageContent", false);
        EngineHost.Set(panel.messageContent, "avatarLoader", Child<AvatarLoader>(panel.messageContent.gameObject, "avatar"));
        var form = Child<MessageForm>(popups, "MessageForm", false);
        var audience = Child<ToggleGroup>(form.gameObject, "audience");
        // Both toggles share one ToggleGroup, so at most one audience is on.
        foreach (var toggle in new[] { "allToggles", "agentsToggles" })
        {
            var audienceToggle = Child<Toggle>(audience.gameObject, toggle);
            audienceToggle.group = audience;
            EngineHost.Set(form, toggle, audienceToggle);
        }
        Tap(form.gameObject, "closeButton", form.Hide);

        var subclubs = Child<ClubSubclubs>(club.gameObject, "Subclubs", false);
        subclubs.prefabSubclub = Prefab<SubclubItem>(prefabs, "subclubItem", "avatarLoader");
        subclubs.content = Child<RectTransform>(subclubs.gameObject, "content");
        subclubs.noSubclubs = Label(subclubs.gameObject, "noSubclubs", "No sub-clubs", false).gameObject;
        subclubs.loadingIndicator = Label(subclubs.gameObject, "loadingIndicator", "Loading...", false).gameObject;
        Child<ClubDetailPopup>(popups, "ClubDetailPopup", false);
        // Messages and Subclubs join the in-club screens.
        club.inClubScreens = club.inClubScreens.Append(panel.gameObject).Append(subclubs.gameObject).ToArray();

        // The management screen; its back button leaves the club for the club list.
        var manage = clubs.Manage.GetComponent<ManageClub>();
        var main = Child(manage.gameObject, "mainContent");
        EngineHost.Set(manage, "mainContent", main);
        EngineHost.Set(manage, "removeClubButton", Child<Button>(main, "removeClubButton"));
        EngineHost.Set(manage, "statisticButton", Child<Button>(main, "statisticButton"));
        // Back deactivates the club panel and runs the clubs screen's OnEnable directly, without
        // toggling that object.
        EngineHost.Set(manage, "backButton", Tap(manage.gameObject, "backButton", () => { club.gameObject.SetActive(false); clubs.OnEnable(); }));
        ManageStatistic(manage, prefabs);
        Child<DatePicker>(popups, "DatePicker", false);

        var history = Child<ClubOperationHistory>(club.gameObject, "OperationHistory", false);
        clubs.clubOperationHistory = history;
        Tap(menu.gameObject, "operationHistoryButton", () => club.ShowInClubScreen("OperationHistory"));
        history.scroller = Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(history.gameObject, "operations");
        history.textNoHistory = Label(history.gameObject, "textNoHistory", "No operations", false).gameObject;
        history.loadingIndicator = Label(history.gameObject, "loadingIndicator", "Loading...", false).gameObject;
        var operation = Prefab<ClubOperationHistoryItem>(prefabs, "operationItem");
        foreach (var field in new[] { "commissionHistory", "commissionTournament", "gameCompensation", "masterclubCommission", "selfOperation", "tRebuyHistoryItem", "tRegistrationHistory", "winningHistoryItem" })
        {
            // The component type comes from ClubOperationHistoryItem's private field of that name.
            // A name with no such field makes GetField return null and FieldType throw.
            EngineHost.Set(operation, field, Child(operation.gameObject, field, false).AddComponent(typeof(ClubOperationHistoryItem).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType));
        }
        var transfer = Child<TransferUIView>(operation.gameObject, "transferView", false);
        transfer.avatarLoader = Child<AvatarLoader>(transfer.gameObject, "avatar");
        EngineHost.Set(operation, "transferView", transfer);
        history.cellViewPrefab = operation;
        // OperationHistory joins the in-club screens under the name the menu button opens.
        club.inClubScreens = club.inClubScreens.Append(history.gameObject).ToArray();

        var remove = Child<ClubRemoveConfirmationPopup>(popups, "ClubRemoveConfirmationPopup", false);
        Label(remove.gameObject, "messageText", "Type the club's ID to delete it");
        Tap(remove.gameObject, "closeButton", remove.Hide);
    }

    // The club's statistics on the management screen: the dates, the game type, the totals and the chart.
    private static void ManageStatistic(ManageClub manage, GameObject prefabs)
    {
        var statistic = Child<ManageClubMainContent>(manage.gameObject, "statistic", false);
        EngineHost.Set(manage, "statistic", statistic.gameObject);
        statistic.manageClub = manage;
        var popup = Child<ManageChartValuePopup>(prefabs, "chartValuePopup");
        popup.text = Child<Text>(popup.gameObject, "text");
        var chart = Child<AwesomeCharts.LineChart>(statistic.gameObject, "chart");
        EngineHost.Set(chart, "valuePopupPrefab", popup);
        EngineHost.Set(statistic, "chart", chart);
        var gameType = Child<Dropdown>(statistic.gameObject, "gameTypeDropdown");
        // Four options, each starting with a space.
        gameType.options = new[] { " All games", " HighLow", " Long backgammon", " Нарды короткие" }.Select(o => new Dropdown.OptionData(o)).ToList();
        EngineHost.Set(statistic, "gameTypeDropdown", gameType);
        // Any change reloads the statistics data.
        gameType.onValueChanged.AddListener(value => statistic.LoadData());
        var tabs = Child<Dropdown>(statistic.gameObject, "chartDropdown");
        tabs.options = new[] { "Games and wins", "Rake" }.Select(o => new Dropdown.OptionData(o)).ToList();
        // Two chart options, with a DropdownController on the same object.
        EngineHost.Set(statistic, "dropdownController", tabs.gameObject.AddComponent<DropdownController>());
        EngineHost.Set(statistic, "gamesLegend", Label(statistic.gameObject, "gamesLegend", "games / wins").gameObject);
        EngineHost.Set(statistic, "rakeLegend", Label(statistic.gameObject, "rakeLegend", "rake").gameObject);
        EngineHost.Set(statistic, "loadingIndicator", Label(statistic.gameObject, "loadingIndicator", "Loading...", false).gameObject);
        EngineHost.Set(statistic, "noDataText", Label(statistic.gameObject, "noDataText", "No data", false).gameObject);
    }

    private static Badge UnreadBadge(GameObject parent)
    {
        var badge = Child<Badge>(parent, "unreadBadge");
        EngineHost.Set(badge, "text", Child<Text>(badge.gameObject, "count"));
        // The icon starts inactive, and the count is a child Text.
        EngineHost.Set(badge, "icon", Label(badge.gameObject, "icon", "new", false).gameObject);
        return badge;
    }

    // A filter's buttons that step the cube and the points ranges.
    private static void CycleButtons(GameObject filter, params UnityEngine.Events.UnityAction[] actions)
    {
        var names = new[] { "proschetFromButton", "proschetToButton", "pointsCountMinButton", "pointsCountMaxButton" };
        for (int i = 0; i < names.Length; i++)
        {
            // Actions match names by index, so the third goes to pointsCountMinButton; fewer than
            // four actions throws.
            Tap(filter, names[i], actions[i]);
        }
    }

    // A backgammon lobby row, whose match block shows only for a match.
    private static GameObject BackgammonRow(GameObject prefabs, string name)
    {
        var row = Prefab<ShortBackgammonListItem>(prefabs, name, "avatarLoader", "opponentAvatarLoader");
        var matches = Child(row.gameObject, "matches");
        EngineHost.Set(row, "matches", matches);
        // Four match-point texts inside the matches block.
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
        // The tabs field starts empty; what is built here are the buttons below.
        EngineHost.Set(tabs, "tabs", new GameObject[0]);
        for (int i = 0; i < names.Length; i++)
        {
            // Copied because a for variable is shared by every iteration's lambda; without the
            // copy, each tab would open index names.Length.
            int index = i;
            var tab = Tap(tabs.gameObject, names[i], () => tabs.ShowTab(index)).gameObject.AddComponent<TabButton>();
            // tabIndex matches the index the button opens.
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
        // Range 3 to 13, starting at 3.
        slider.minValue = 3;
        slider.maxValue = 13;
        slider.value = 3;
        EngineHost.Set(points, "slider", slider);
        return points;
    }

    // The menu's other screens: the top panel's user, news, the profile with its options and e-mail
    // popup, the store's info panels, and the club's game history.
    private static void MenuScreens(GameObject canvas, GameObject popups, TopPanelScreen topPanel, MainBottomMenuScreen bottomMenu, Store store)
    {
        var prefabs = Child(canvas, "MenuPrefabs", false);
        var userInfo = Child<UserInfo>(topPanel.gameObject, "userInfo");
        userInfo.avatarLoader = Child<AvatarLoader>(userInfo.gameObject, "avatar");
        topPanel.gameObject.AddComponent<MainMenuTopPanel>();
        Localized(Tap(bottomMenu.gameObject, "newsButton", bottomMenu.ShowNews), "Menu.News");
        Localized(Tap(bottomMenu.gameObject, "profileButton", bottomMenu.ShowProfile), "Menu.Profile");
        // Finds the clubs and store buttons that Menu made earlier, inactive ones included, and
        // gives them labels.
        foreach (var button in bottomMenu.GetComponentsInChildren<Button>(true).Where(b => b.name is "clubsButton" or "storeButton"))
        {
            Localized(button, button.name == "clubsButton" ? "Menu.Clubs" : "Menu.Store");
        }
        // The chained call returns the container, not the label, so the field holds the panel.
        EngineHost.Set(store, "infoTimeBank", Label(Child(store.gameObject, "infoTimeBank"), "label", "time bank info").transform.parent.gameObject);
        EngineHost.Set(store, "infoRnd", Label(Child(store.gameObject, "infoRnd", false), "label", "random input info").transform.parent.gameObject);
        // Labels each store tab, goldTab and crystalTab, with its own name.
        foreach (Transform tab in store.GetComponentInChildren<TabsController>().transform)
        {
            Label(tab.gameObject, "label", tab.name);
        }

        // News: pages of five, each row a header, a text and a picture; the scroller's slider is its scroll bar.
        var news = Child<NewsScreenController>(canvas, "NewsScreen", false);
        var list = Child<NewsList>(news.gameObject, "newsList");
        // Five news items per page.
        list.count = 5;
        list.scroller = Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(list.gameObject, "scroller");
        list.scroller.gameObject.AddComponent<Slider>();
        list.loadingIndicator = Label(list.gameObject, "loadingIndicator", "Loading...", false).gameObject;
        var item = Prefab<NewsItem>(prefabs, "newsItem", "avatarLoader");
        EngineHost.Set(item, "button", item.GetComponent<Button>());
        list.cellViewPrefab = item;
        var single = Child<SingleNews>(news.gameObject, "singleNews", false);
        single.newsScreenController = news;
        single.avatarLoader = Child<AvatarLoader>(single.gameObject, "picture");
        EngineHost.Set(news, "newsListObject", list.gameObject);
        EngineHost.Set(news, "singleNewsObject", single.gameObject);

        // The profile, its options and the e-mail confirmation.
        var profile = Child<ProfileScreen>(canvas, "ProfileScreen", false);
        var fullRegistration = Child<Button>(profile.gameObject, "fullRegistraionButton", false);
        EngineHost.Set(profile, "fullRegistraionButton", fullRegistration);
        // The layout component is given the same button's object.
        EngineHost.Set(profile.gameObject.AddComponent<ProfileScreenLayout>(), "fullRegistraionButton", fullRegistration.gameObject);
        foreach (var (container, field) in new[] { ("numberTextContainer", "numberText"), ("emailContainer", "emailText"), ("timeBank", "timeBankCount") })
        {
            var panel = Child(profile.gameObject, container);
            EngineHost.Set(profile, container, panel);
            EngineHost.Set(profile, field, Child<Text>(panel, field));
        }
        Child<NameInputField>(profile.gameObject, "name");
        Tap(profile.gameObject, "optionsButton", profile.ShowOptions);
        Child<Button>(profile.gameObject, "privacyPolicyButton").gameObject.AddComponent<PrivacyPolicyButton>();
        Child<TextureLoader>(profile.gameObject, "textureLoader");
        Child<EmailConfirmationPopup>(popups, "EmailConfirmationPopup", false);
        var options = Child<OptionsScreen>(canvas, "OptionsScreen", false);
        var language = Child<Dropdown>(options.gameObject, "languageDropdown");
        language.options.Add(new Dropdown.OptionData("Русский"));
        language.options.Add(new Dropdown.OptionData("English"));
        // stringNames align by index with the options, Russian first; OptionsScreen casts that
        // index to Languages.
        language.gameObject.AddComponent<DropdownLocalization>().stringNames = new[] { "Languages.Russian", "Languages.English" };
        EngineHost.Set(options, "languageDropdown", language);

        // true is needed because the club panel is inactive, and Clubs must have run first.
        History(UnityEngine.Object.FindObjectOfType<ClubController>(true), prefabs);
    }

    // A button's label, in the chosen language.
    private static void Localized(Button button, string key)
    {
        // The label is a new child Text that carries the key for TextLocalization.
        Child<Text>(button.gameObject, "label").gameObject.AddComponent<TextLocalization>().stringName = key;
    }

    // The club's game history: the games list with its currency tabs and game-type dropdown, a game's
    // moves and a HighLow game's rounds.
    private static void History(ClubController club, GameObject prefabs)
    {
        // historyButton opens the screen named History, which is the panel made next.
        Localized(Tap(club.gameObject, "historyButton", () => club.ShowInClubScreen("History")), "Menu.History");
        var history = Child<MovesHistoryController>(club.gameObject, "History", false);
        club.inClubScreens = club.inClubScreens.Append(history.gameObject).ToArray();

        var games = Child<GamesHistoryController>(history.gameObject, "gamesHistory");
        EngineHost.Set(games, "tabsController", Tabs(games.gameObject, "goldTab", "diamondsTab"));
        var dropdown = Child<Dropdown>(games.gameObject, "gameTypeDropdown");
        // Four options, each starting with a space.
        foreach (var option in new[] { " Все игры", " Ралвевекс", " Нарды длинные", " Нарды короткие" })
        {
            dropdown.options.Add(new Dropdown.OptionData(option));
        }
        // Any change calls OnDropdownValueChanged.
        dropdown.onValueChanged.AddListener(value => games.OnDropdownValueChanged());
        EngineHost.Set(games, "gameTypeDropdown", dropdown);
        games.cellViewPrefab = Prefab<GamesHistoryItem>(prefabs, "historyGame");
        Icon(games.cellViewPrefab, "goldImage", "gold");
        Icon(games.cellViewPrefab, "diamondImage", "diamonds");
        // Fills the controller's public scroller, loading indicator and empty text through out
        // parameters.
        HistoryList(games.gameObject, out games.scroller, out games.loadingIndicator, out games.textNoHistory, "No games");

        var moves = Child<MovesList>(history.gameObject, "movesList", false);
        EngineHost.Set(moves, "cellViewPrefab", Prefab<MoveItem>(prefabs, "move"));
        EngineHost.Set(moves, "sendLogButton", Child<Button>(moves.gameObject, "sendLogButton").gameObject);
        EngineHost.Set(moves, "movesHistoryController", history);
        // The empty text is always "No moves"; the field name only decides where it goes.
        HistoryPanel(moves, "noMovesText");

        var rounds = Child<RalvevexTransactionList>(history.gameObject, "transactionList", false);
        EngineHost.Set(rounds, "cellViewPrefab", Prefab<RalvevexTransactionItem>(prefabs, "round"));
        HistoryPanel(rounds, "noMovesText");

        EngineHost.Set(history, "gamesList", games);
        EngineHost.Set(history, "movesList", moves);
        EngineHost.Set(history, "transactionList", rounds);
    }

    private static void HistoryList(GameObject parent, out EnhancedUI.EnhancedScroller.EnhancedScroller scroller, out GameObject loading, out GameObject empty, string emptyText)
    {
        // The loading and empty texts start inactive.
        scroller = Child<EnhancedUI.EnhancedScroller.EnhancedScroller>(parent, "scroller");
        loading = Label(parent, "loadingIndicator", "Loading...", false).gameObject;
        empty = Label(parent, "textNoHistory", emptyText, false).gameObject;
    }

    // A game's moves or rounds: the list, its currency icons and its empty text.
    private static void HistoryPanel(Component panel, string emptyField)
    {
        HistoryList(panel.gameObject, out var scroller, out var loading, out var empty, "No moves");
        EngineHost.Set(panel, "scroller", scroller);
        EngineHost.Set(panel, "loadingIndicator", loading);
        EngineHost.Set(panel, emptyField, empty);
        Icon(panel, "goldImage", "gold");
        Icon(panel, "diamondImage", "diamonds");
    }
}
