/*
 * Builds and updates the board view. It gathers the cell views for the local player's side and
 * numbers them, creates 15 white and 15 black chips, and moves the chips to match lists of chip
 * and cell data. In chip data, -1 means discarded and -2 means the bar; any other value is a cell
 * index. Each side has an old and a new discard slot, and their counts are kept in step. The setup
 * methods must run before UpdateBoardView, which indexes allCells and allChips and uses the slots
 * and bars they assign.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class Board : MonoBehaviour
{
    public BoardType type;

    [SerializeField]
    private ChipView chipPrefab;

    [SerializeField]
    private CellView _firstPlayerHeadView;
    [SerializeField]
    private CellView _secondPlayerHeadView;

    [SerializeField]
    private GameObject[] firstPlayerParts;
    [SerializeField]
    private GameObject[] secondPlayerParts;
    /// <summary>
    /// Set in the inspector but replaced by either cell setup method; a cell's array position is
    /// the index the data lists use.
    /// </summary>
    [SerializeField]
    private CellView[] allCells = new CellView[0];
    /// <summary>
    /// Filled by CreateChips: positions 0 to 14 hold the white chips and 15 to 29 the black ones,
    /// matching chipIndex in chip data.
    /// </summary>
    private ChipView[] allChips = new ChipView[0];

    public CellView[] AllCells { get { return allCells; } }
    public ChipView[] AllChips { get { return allChips; } }


    public ChipView[] firstPlayerChipsViews;
    public ChipView[] secondPlayerChipsViews;

    /// <summary>
    /// When the local player is not first, the two serialized head cells swap roles.
    /// </summary>
    public CellView GetFirstPlayerHeadView(bool localPlayerIsFirst)
    {
        return localPlayerIsFirst ? _firstPlayerHeadView : _secondPlayerHeadView;
    }

    public CellView GetSecondPlayerHeadView(bool localPlayerIsFirst)
    {
        return localPlayerIsFirst ? _secondPlayerHeadView : _firstPlayerHeadView;
    }


    public DiscardedChips topDiscardChips;
    public DiscardedChips topDiscardChipsNew;
    public DiscardedChips bottomDiscardChips;
    public DiscardedChips bottomDiscardChipsNew;

    [HideInInspector]
    public DiscardedChips player1DiscardedChips;
    [HideInInspector]
    public DiscardedChips player2DiscardedChips;

    [SerializeField]
    BoardBarView topBar;
    [SerializeField]
    BoardBarView bottomBar;

    public BoardBarView firstPlayerBarView;
    public BoardBarView secondPlayerBarView;


    int oldScreenW;
    int oldScreenH;

    // Update is called once per frame
    void Update()
    {
        if (allCells != null && allCells.Length > 0)
        {
            if (oldScreenW != Screen.width || oldScreenH != Screen.height)
            {
                oldScreenW = Screen.width;
                oldScreenH = Screen.height;
            }

        }
    }

    /// <summary>
    /// When the local player is first, their slot is the bottom one. Player 1's slot is white and
    /// player 2's is black, and each new slot takes the color of the old slot on its side: local
    /// first gives white at the bottom and black at the top.
    /// </summary>
    public void SetupDiscardSlots(bool localPlayerIsFirst = true)
    {
        if (localPlayerIsFirst)
        {
            player1DiscardedChips = bottomDiscardChips;
            player2DiscardedChips = topDiscardChips;
        }
        else {
            player1DiscardedChips = topDiscardChips;
            player2DiscardedChips = bottomDiscardChips;
        }

        player1DiscardedChips.ChipColor = ChipColor.White;
        player2DiscardedChips.ChipColor = ChipColor.Black;

        topDiscardChipsNew.ChipColor = player1DiscardedChips == topDiscardChips ? ChipColor.White : ChipColor.Black;
        bottomDiscardChipsNew.ChipColor = player1DiscardedChips == topDiscardChips ? ChipColor.Black : ChipColor.White;
    }

    /// <summary>
    /// Here the flag means the local player is second, the reverse of SetupDiscardSlots; when the
    /// local player is first, the first player's bar is the top one.
    /// </summary>
    public void SetupBarViews(bool localPlayerIsSecond)
    {
        firstPlayerBarView = localPlayerIsSecond ? bottomBar : topBar;
        secondPlayerBarView = localPlayerIsSecond ? topBar : bottomBar;
    }

    /// <summary>
    /// Cells come in hierarchy order, skipping inactive objects. With 24 cells, the first-player
    /// view numbers indices 0 to 23 as 24 down to 1. The second-player view numbers indices 0 to 11
    /// as 12 down to 1 and indices 12 to 23 as 24 down to 13; for example, index 12 gives 24 - 0 =
    /// 24.
    /// </summary>
    public void SetupCellsViews(bool localPlayerIsSecondPlayer = false)
    {

        List<CellView> firstPlayerCellView = new List<CellView>();
        List<CellView> secondPlayerCellView = new List<CellView>();

        foreach (var item in firstPlayerParts)
        {
            firstPlayerCellView.AddRange(item.GetComponentsInChildren<CellView>());
        }

        foreach (var item in secondPlayerParts)
        {
            secondPlayerCellView.AddRange(item.GetComponentsInChildren<CellView>());
        }
        allCells = !localPlayerIsSecondPlayer ? firstPlayerCellView.ToArray() : secondPlayerCellView.ToArray();

        int pos = 0;
        for (int i = 0; i < allCells.Length; i++)
        {
            allCells[i].Index = i;

            if (localPlayerIsSecondPlayer)
            {
                pos = 24 - (i >= 12 ? i - 12 : i + 12);
            }
            else {
                pos = 24 - i;
            }

            allCells[i].SetNumber(pos);
        }
    }

    /// <summary>
    /// Uses only the first-player parts and reverses them for the second player, so index 0 is
    /// numbered 1 for the second player and 24 for the first.
    /// </summary>
    public void SetupShortBackgammonsCellsViews(bool localPlayerIsSecondPlayer = false)
    {
        List<CellView> firstPlayerCellView = new List<CellView>();

        foreach (var item in firstPlayerParts)
        {
            firstPlayerCellView.AddRange(item.GetComponentsInChildren<CellView>());
        }

        if (localPlayerIsSecondPlayer)
            firstPlayerCellView.Reverse();
        allCells = firstPlayerCellView.ToArray();

        int pos = 0;
        for (int i = 0; i < allCells.Length; i++)
        {
            allCells[i].Index = i;

            pos = localPlayerIsSecondPlayer ? (i + 1) : (24 - i);

            allCells[i].SetNumber(pos);
        }
    }

    /// <summary>
    /// Chips are created in white/black pairs, but allChips holds all the whites first and then all
    /// the blacks.
    /// </summary>
    public void CreateChips()
    {
        int chipCount = 15;
        firstPlayerChipsViews = new ChipView[chipCount];
        secondPlayerChipsViews = new ChipView[chipCount];
        for (int i = 0; i < chipCount; i++)
        {
            firstPlayerChipsViews[i] = CreateChip(ChipColor.White);
            secondPlayerChipsViews[i] = CreateChip(ChipColor.Black);
        }

        List<ChipView> chips = new List<ChipView>();
        chips.AddRange(firstPlayerChipsViews);
        chips.AddRange(secondPlayerChipsViews);
        allChips = chips.ToArray();
        for (int i = 0; i < allChips.Length; i++)
        {
            allChips[i].index = i;
        }
    }

    public ChipView CreateChip(ChipColor chipColor)
    {
        var chip = Instantiate(chipPrefab, transform);
        chip.CurrentChipColor = chipColor;
        return chip;
    }

    /// <summary>
    /// Needs SetupDiscardSlots to have run, since the player discard slots are assigned there.
    /// </summary>
    public void ResetCellsHighlight()
    {
        foreach (CellView item in allCells)
        {
            item.Highlighted = false;
            item.availableMovesList.Clear();
        }

        player1DiscardedChips.Highlight = false;
        player2DiscardedChips.Highlight = false;
        topDiscardChipsNew.Highlight = false;
        bottomDiscardChipsNew.Highlight = false;
    }

    /// <summary>
    /// Pairs cellsData with allCells by position, so cellsData must not be longer than allCells.
    /// </summary>
    public void AvailableMovesHighlight(List<CellData> cellsData)
    {
        for (int i = 0; i < cellsData.Count; i++)
        {
            allCells[i].MoveAvailable = (cellsData[i].availableMoves.Count > 0);
        }
    }

    public void ResetAvailableMovesHighlight()
    {
        foreach (CellView item in allCells)
        {
            item.MoveAvailable = false;
        }

        if (topBar != null)
            topBar.MoveAvailable = false;
        if (bottomBar != null)
            bottomBar.MoveAvailable = false;
    }

    public void UpdateBoardView(List<ChipData> chipsData, List<CellData> cellsData)
    {
        // Every call restarts the counts at zero and rebuilds them from the data, either at once
        // or in a discard animation's callback.
        player1DiscardedChips.DiscardedChipsCount = 0;
        player2DiscardedChips.DiscardedChipsCount = 0;
        topDiscardChipsNew.DiscardedChipsCount = 0;
        bottomDiscardChipsNew.DiscardedChipsCount = 0;

        // Random.Range with ints excludes the upper bound, giving onbar1 to onbar4; the sound is
        // picked once per call and shared by every bar move in it.
        var jumpTransitionSounds = "onbar" + UnityEngine.Random.Range(1, 5);
        foreach (var cData in chipsData)
        {
            ChipView chipView = allChips[cData.chipIndex];
            chipView.GetComponentInChildren<Text>(true).text = cData.chipIndex.ToString();
            if (cData.cellIndex == -1)
            {
                //Discard
                DiscardedChips discardedChips = player1DiscardedChips;
                // Black chips count toward player 2's slot; all others count toward player 1's.
                if (chipView.CurrentChipColor == ChipColor.Black)
                {
                    discardedChips = player2DiscardedChips;
                }

                if (chipView.Cell != null)
                {
                    chipView.Cell.Chips.Remove(chipView);
                    chipView.Cell.UpdateChipsPositions(false);
                    chipView.Cell = null;
                   
                    // Backgammon boards animate the chip to the old slot; other types send it to
                    // the new slot on the same side. Either callback counts the chip in both
                    // slots.
                    if (type == BoardType.Backgammon)
                    {
                        chipView.Discard(discardedChips.discardedChipPositionRect, () =>
                        {
                            discardedChips.DiscardedChipsCount++;
                            IncrementDiscardedChipsOnNewBoard(discardedChips);
                        });
                    }
                    else
                    {
                        if (discardedChips == bottomDiscardChips)
                        {
                            
                            chipView.Discard(bottomDiscardChipsNew.discardedChipPositionRect, () =>
                            {
                                discardedChips.DiscardedChipsCount++;
                                IncrementDiscardedChipsOnNewBoard(discardedChips);
                            });
                        }
                        else
                        {
                          

                            chipView.Discard(topDiscardChipsNew.discardedChipPositionRect, () =>
                            {
                                discardedChips.DiscardedChipsCount++;
                                IncrementDiscardedChipsOnNewBoard(discardedChips);
                            });


                        }
                    }
                }
                else
                {
                    // A chip that is still animating is left to its pending callback, which counts
                    // it; counting it here as well would count it twice.
                    if (!chipView.discardInProcess)
                    {
                        discardedChips.DiscardedChipsCount++;
                        IncrementDiscardedChipsOnNewBoard(discardedChips);
                        chipView.gameObject.SetActive(false);
                    }
                }
            }
            else if (cData.cellIndex == -2)
            {
                //Add to Bar
                BoardBarView barView = firstPlayerBarView;
                if (chipView.CurrentChipColor == ChipColor.Black)
                {
                    barView = secondPlayerBarView;
                }

                // The sound plays and the chip is added only when it isn't already on that bar.
                if (chipView.Cell != barView)
                {
                    UnityEngine.Object.FindObjectOfType<SoundSheduler>().PlayOneShotSound(jumpTransitionSounds, 1f);
                	barView.AddChip(chipView, true, false);
                }
            }
            else
            {
                CellView cellView = allCells[cData.cellIndex];
                
                if (chipView.Cell != cellView )
                {
                    // localIndex is the chip's position in that cell's data list (-1 if absent);
                    // cellsData must line up with allCells by index.
                    chipView.localIndex = cellsData[cData.cellIndex].chips.IndexOf(chipView.index);
                    cellView.AddChip(chipView, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors a count onto the new slot on the same side: bottom goes to bottom-new, anything else
    /// to top-new.
    /// </summary>
    private void IncrementDiscardedChipsOnNewBoard(DiscardedChips dChips)
    {
        if (dChips == bottomDiscardChips)
        {
            bottomDiscardChipsNew.DiscardedChipsCount++;
        }
        else
        {
            topDiscardChipsNew.DiscardedChipsCount++;
        }

    }
}
