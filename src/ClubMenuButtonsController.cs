using UnityEngine;

/// <summary>
/// The club menu's buttons: the admin ones show only to the club's creator and its agents.
/// </summary>
public class ClubMenuButtonsController : MonoBehaviour
{
    [SerializeField] private GameObject[] adminButtons;

    public void Setup(bool agent, bool creator)
    {
        foreach (GameObject button in adminButtons)
        {
            button.SetActive(agent || creator);
        }
    }
}
