/*
 * Shows one of two serialized text objects and hides the other, based on a write-only flag.
 */
using UnityEngine;

public class DoublingDialogTextSwitcher : MonoBehaviour
{
	[SerializeField]
	private GameObject rateText;

	[SerializeField]
	private GameObject daveText;

	public bool RateText
	{
		set
		{
			Debug.Log("Set");
			rateText.SetActive(value);
			daveText.SetActive(!value);
		}
	}
}
