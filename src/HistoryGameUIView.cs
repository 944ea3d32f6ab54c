/*
 * Holds inspector-assigned references to the texts, avatar loaders and winner markers of a
 * scroller cell that shows one game between an initiator and an opponent; the class has no logic
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using DG.Tweening;

public class HistoryGameUIView : EnhancedScrollerCellView
{
    public Text GameIdText;
    public Text DateTimeText;
    public AvatarLoader avatarIni;
    public AvatarLoader avatarVs;
    public Text IDIniText;
    public Text NameIniText;
    public Text IDInitAgentText;
    public Text NameVsText;
    public GameObject IDInitAgentBg;
    public Text IDVsText;
    public Text IDVsAgentText;
    public GameObject IDVsAgentBg;
    public Text WinningText;
    public Text RakeText;
    public GameObject WinnerIniImage;
    public GameObject WinnerVsImage;
}
