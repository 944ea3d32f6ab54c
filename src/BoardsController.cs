/*
 * Switches the game screen between board skins and relays board information to each info panel.
 * SetBoardView is the central step. It turns on the panel at the chosen index in three parallel
 * lists and updates the cells. It stores the index as a BoardType on the board, UI and popup
 * controllers and saves it in PlayerPrefs under "BoardType". It then reapplies cell layout,
 * highlights, bar colour and dice positions. Start restores the saved index, or 1 when none
 * exists. The IBoardInfo methods forward their arguments unchanged to each info panel's own
 * IBoardInfo component.
 */
using UnityEngine;
using System.Collections.Generic;
using ShortBackgammon;
using LongBackgammon;

public class BoardsController : MonoBehaviour, IBoardInfo
{
    public Board board;

    public UIController uiController;

    public GamePopupController gamePopupController;

    public List<GameObject> infoPanels;

    public List<GameObject> boardPanels;

    public List<GameObject> rightPanels;

    public IngameMenu ingameMenu;

    public BoardCellsController oldBoardCellsController;
    public BoardCellsController newBoardCellsController;

    public RectTransform[] topPlayerDicePositions;
    public RectTransform[] bottomPlayerDicePositions;
    public RectTransform[] middlePlayerDicePositions;

    public CellSelectionImageGroup[] oldBoardCellSelection;
    public CellSelectionImageGroup[] newBoardCellSelection;

    public BoardBarView[] boardBarViews;

    public Color boardBarCircleYellow;
    public Color boardBarCircleBlue;
    
    public ShortBackgammonGameController sbGameController;
    public LongBackgammonGameController lbGameController;

    /// <summary>
    /// Element 0 serves OldBoard and element 1 WoodenBoard; any other type gives null, and so do
    /// the two properties below.
    /// </summary>
    public RectTransform TopPlayerDicePosition
    {
        get
        {
            switch (board.type)
            {
                case BoardType.OldBoard: return topPlayerDicePositions[0];
                case BoardType.WoodenBoard: return topPlayerDicePositions[1];
                default: return null;
            }
        }
    }

    public RectTransform BottomPlayerDicePosition
    {
        get
        {
            switch (board.type)
            {
                case BoardType.OldBoard: return bottomPlayerDicePositions[0];
                case BoardType.WoodenBoard: return bottomPlayerDicePositions[1];
                default: return null;
            }
        }
    }

    public RectTransform MiddlePlayerDicePosition
    {
        get
        {
            switch (board.type)
            {
                case BoardType.OldBoard: return middlePlayerDicePositions[0];
                case BoardType.WoodenBoard: return middlePlayerDicePositions[1];
                default: return null;
            }
        }
    }

    private void Start()
    {
        if (PlayerPrefs.HasKey("BoardType"))
        {
            int boardType = PlayerPrefs.GetInt("BoardType");
            SetBoardView(boardType);
        }
        else
        {
            SetBoardView(1); //WoodenBoard
        }
    }

    /// <summary>
    /// The index picks by position in each list, so the panels must be ordered like the BoardType
    /// values; an index past a list's end leaves all of that list's panels off.
    /// </summary>
    public void SetBoardView(int index)
    {
        for (int i = 0; i < infoPanels.Count; i++)
        {
            infoPanels[i].SetActive(index == i);
        }
        for (int i = 0; i < boardPanels.Count; i++)
        {
            boardPanels[i].SetActive(index == i);
        }
        for (int i = 0; i < rightPanels.Count; i++)
        {
            rightPanels[i].SetActive(index == i);
        }
        // Only active cells are found, so inactive ones keep the previous look.
        CellView[] cells = FindObjectsOfType<CellView>();
        foreach (var cell in cells)
        {
            cell.SetCellView((BoardType)index);
        }

        // The dice position properties read board.type, and it is stored before the dice step
        // below.
        board.type = (BoardType)index;
        uiController.boardType = (BoardType)index;
        gamePopupController.boardType = (BoardType)index;
        PlayerPrefs.SetInt("BoardType", index);
        // Any index other than 0 takes the new-board branch.
        if (index == 0)
        { //OldBoard
            oldBoardCellsController.UpdateView();
            for (int i = 0; i < oldBoardCellSelection.Length; i++)
            {
                oldBoardCellSelection[i].SelectHighlightTriangles();
            }
            for (int i = 0; i < boardBarViews.Length; i++)
            {
                boardBarViews[i].SetupBarCircleColor(boardBarCircleYellow);
            }
        }
        else
        {
            //NewBoard
            newBoardCellsController.UpdateView();
            for (int i = 0; i < newBoardCellSelection.Length; i++)
            {
                newBoardCellSelection[i].SelectHighlightTriangles();
            }
            for (int i = 0; i < boardBarViews.Length; i++)
            {
                boardBarViews[i].SetupBarCircleColor(boardBarCircleBlue);
            }
        }

        // Each game controller is optional and is skipped when not assigned.
        if (sbGameController != null)
        {
            sbGameController.SetDicePosition();
        }
        if (lbGameController != null)
        {
            lbGameController.SetDicePosition();
        }
    }

    public void SetupGameId(string gameId)
    {
        foreach (var panel in infoPanels)
        {
            // Each info panel must carry an IBoardInfo component, or this call fails on null.
            IBoardInfo boardInfoPanel = panel.GetComponent<IBoardInfo>();
            boardInfoPanel.SetupGameId(gameId);
        }
    }
    
    public void SetRate(string rate)
    {
        foreach (var panel in infoPanels)
        {
            IBoardInfo boardInfoPanel = panel.GetComponent<IBoardInfo>();
            boardInfoPanel.SetRate(rate);
        }
    }
    
    public void SetPlayerPips(
        int firstPlayerPips, int secondPlayerPips, bool localPlayerIsSecond, bool localPlayerInitiator,
        bool localPlayerInGame
    )
    {
        foreach (var panel in infoPanels)
        {
            IBoardInfo boardInfoPanel = panel.GetComponent<IBoardInfo>();
            boardInfoPanel.SetPlayerPips(
                firstPlayerPips, secondPlayerPips, localPlayerIsSecond, localPlayerInitiator, localPlayerInGame
            );
        }
    }
    
    public void SetupCurrencyImages(int currency, bool match = false, bool longgammon = false)
    {
        foreach (var panel in infoPanels)
        {
            IBoardInfo boardInfoPanel = panel.GetComponent<IBoardInfo>();
            boardInfoPanel.SetupCurrencyImages(currency, match, longgammon);
        }
    }
    
    public void UpdatePlayerInfo(
        ShortBackgammon.Participant participant, bool firstPlayer, MatchData matchData, int maxRateFactor, BackgammonGame game
    )
    {
        foreach (var panel in infoPanels)
        {
            IBoardInfo boardInfoPanel = panel.GetComponent<IBoardInfo>();
            boardInfoPanel.UpdatePlayerInfo(participant, firstPlayer, matchData, maxRateFactor, game);
        }
    }
    
    /// <summary>
    /// Saves the choice without changing the view; Start applies it on the next load.
    /// </summary>
    public void SavePrefsBoardView(int type)
    {
        PlayerPrefs.SetInt("BoardType", type);
    }
}
