/*
 * Shows the create-club button only when the user has at least 100000 diamonds and
 * userHasCreatedClub is false. The join button moves right to x 181 to make room, or back to x 0
 * when the create button is hidden. The join button itself appears only for fully registered
 * users.
 */
using UnityEngine;

public class ClubBottomButtonsController : MonoBehaviour
{
    public RectTransform joinClubButton;
    public RectTransform createClubButton;
    public bool userHasCreatedClub = true;

    public void UpdateButtonsView()
    {
        if(UserDataManager.Instance.diamond >= 100000f && !userHasCreatedClub)
        {
            ShowCreateClubButton();
        }
        else
        {
            HideCreateClubButton();
        }

        joinClubButton.gameObject.SetActive(UserDataManager.Instance.FullRegistration);
    }

    void ShowCreateClubButton()
    {
        createClubButton.gameObject.SetActive(true);
        joinClubButton.anchoredPosition = new Vector2(181, joinClubButton.anchoredPosition.y);
    }

    void HideCreateClubButton()
    {
        createClubButton.gameObject.SetActive(false);
        joinClubButton.anchoredPosition = new Vector2(0, joinClubButton.anchoredPosition.y);
    }
}
