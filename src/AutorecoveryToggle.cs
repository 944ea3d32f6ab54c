/*
 * Looks up the Toggle on its own GameObject when the behaviour starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutorecoveryToggle : MonoBehaviour {

	void Start ()
    {
        var toggle = GetComponent<Toggle>();
	}

    private void OnToggleValueChanged(bool isOn)
    {
    }
}
