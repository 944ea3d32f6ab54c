/*
 * A top panel whose gold and diamond buttons open the store on its GOLD or CRYSTAL tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopPanelScreen : ScreenComponent
{
    [SerializeField] private Button goldButton;
    [SerializeField] private Button diamondButton;

    private void Start()
    {
        goldButton.onClick.AddListener(OnGoldButton);
        diamondButton.onClick.AddListener(OnDiamondButton);
    }

    private void OnGoldButton()
    {
        // The store is shown first because FindObjectOfType finds only active objects.
        FindObjectOfType<MainBottomMenuScreen>().ShowStore();
        FindObjectOfType<Store>().GetComponentInChildren<TabsController>().ShowTab(Store.TabType.GOLD);
    }

    private void OnDiamondButton()
    {
        FindObjectOfType<MainBottomMenuScreen>().ShowStore();
        FindObjectOfType<Store>().GetComponentInChildren<TabsController>().ShowTab(Store.TabType.CRYSTAL);
    }
}
