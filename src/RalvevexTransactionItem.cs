using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;

/// <summary>
/// One round of a HighLow game in the history: both players' random strings of the two rolls, the
/// results; the side bet, whose move it was and the winning are kept with it.
/// </summary>
public class RalvevexTransactionItem : EnhancedScrollerCellView
{
    public Text TextTs;
    public Text RngInitString1;
    public Text RngJoinString1;
    public Text RngInitString2;
    public Text RngJoinString2;
    public Text TextResult1;
    public Text TextResult2;

    public bool hiBet;
    public bool localPlayerMove;
    public float winning;
}
