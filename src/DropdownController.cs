/*
 * Keeps at most one tab object active, matching the index chosen in the Dropdown on this
 * GameObject, and reports each choice through selectedIndex and tabSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DropdownController : MonoBehaviour {
	public Action<int> tabSelected;
	public int selectedIndex;

	[SerializeField]
	private GameObject[] tabs;
	[SerializeField]
	private int startTabIndex;
	[SerializeField]
	private bool showTabOnEnable = true;
	
	private void OnEnable () {
        if (showTabOnEnable) {
            ShowTab(startTabIndex);
            // The value is set before the listener is added below, so this change does not run
            // ShowTab a second time.
            GetComponent<Dropdown>().value = startTabIndex;
        }
		GetComponent<Dropdown> ().onValueChanged.AddListener (ShowTab);
	}

	private void OnDisable () {
		GetComponent<Dropdown> ().onValueChanged.RemoveListener (ShowTab);
	}

	public void ShowTab (int index) {
		selectedIndex = index;
		if (tabSelected != null) {
			tabSelected (index);
		}
		for (int i = 0; i < tabs.Length; i++) {
			// An index outside the array, such as -1, deactivates every tab.
			tabs [i].SetActive (i == index);
		}
	}
}
