/*
 * On non-mobile platforms, moves the money display to x = -70 and shows the quit button; on mobile
 * it hides the button.
 */
using UnityEngine;

public class MainMenuTopPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform moneyRect;
    [SerializeField]
    private GameObject quitButton;

	void Start()
	{
		if (!DeviceInfo.IsMobilePlatform)
		{
			moneyRect.anchoredPosition = new Vector2(-70, moneyRect.anchoredPosition.y);
		}
		quitButton.SetActive(!DeviceInfo.IsMobilePlatform);
	}
}
