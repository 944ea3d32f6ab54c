/*
 * Shows one tab object at a time and marks the TabButton children whose TabIndex matches as
 * selected. Each switch also invokes tabSelected and, except during enabling, playSound. Every
 * frame the animator receives the selected index.
 */
using UnityEngine;
using System;

public class TabsController : MonoBehaviour
{
    [SerializeField] private bool showTabOnEnable = true;
    public Animator animator;


    public Action<int> tabSelected;
    public Action playSound;

    public int selectedIndex;

    [SerializeField]
    private GameObject[] tabs;
    [SerializeField]
    private int startTabIndex;

    /// <summary>
    /// False while OnEnable shows the start tab, so that opening the object plays no sound. It
    /// becomes true afterwards and is cleared again on disable.
    /// </summary>
    private bool objectAlreadyCreated;

    private void OnEnable()
    {
        if (showTabOnEnable)
        {
            ShowTab(startTabIndex);
        }

        objectAlreadyCreated = true;
    }

    private void OnDisable()
    {
        objectAlreadyCreated = false;
    }

    public void ShowTab(int index)
    {
        selectedIndex = index;
        if (tabSelected != null)
        {
            tabSelected(index);
        }

        if (objectAlreadyCreated)
        {
            if (playSound != null)
            {
                playSound();
            }
        }

        // Null entries are skipped, and an index outside the array hides every tab.
        for (var i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] != null)
            {
                tabs[i].SetActive(i == index);
            }
        }

        // Without an includeInactive argument, GetComponentsInChildren skips inactive buttons, so
        // their Selected flag is left as it was.
        foreach (TabButton tabButton in GetComponentsInChildren<TabButton>())
        {
            tabButton.Selected = tabButton.TabIndex == index;
        }
    }

    /// <summary>
    /// Pushed every frame, so direct writes to selectedIndex also reach the animator.
    /// </summary>
    private void Update()
    {
        if (animator != null)
        {
            animator.SetInteger("tabSelected", selectedIndex);
        }
    }
}
