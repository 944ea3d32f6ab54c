/*
 * A store screen with two buttons that switch between a time-bank info panel and an RND info
 * panel. Each button shows its own panel and hides the other.
 */
using UnityEngine;
using UnityEngine.UI;

public class Store : ScreenComponent
{
    public static class TabType
    {
        public const int GOLD = 0;
        public const int CRYSTAL = 1;
    }

    [SerializeField]
    private Button timeBankStore;
    [SerializeField]
    private Button RNDStore;

    [SerializeField]
    private GameObject infoTimeBank;
    [SerializeField]
    private GameObject infoRnd;

    /// <summary>
    /// Only wires the buttons, so this code does not choose which panel is visible at first.
    /// </summary>
    private void Start()
    {
        timeBankStore.onClick.AddListener(OnTimeBankButton);
        RNDStore.onClick.AddListener(OnRNDButton);
    }

    private void OnRNDButton()
    {
        infoTimeBank.SetActive(false);
        infoRnd.SetActive(true);
    }

    private void OnTimeBankButton()
    {
        infoTimeBank.SetActive(true);
        infoRnd.SetActive(false);
    }
}
