/*
 * Sets portrait orientation when it starts. Close deactivates each non-null object in
 * UIcomponents.
 */
using UnityEngine;

public class UIManager : MonoBehaviour 
{
	[SerializeField] private GameObject[] UIcomponents;

	void Start()
	{
        ScreenOrientationManager.SetPortraitOrientation ();
	}

	public void Close()
	{
		for (int i = 0; i < UIcomponents.Length; i++)
		{
            if (UIcomponents[i] != null)
            {
                UIcomponents[i].SetActive(false);
            }
		}
	}
}
