/*
 * Popup form for joining a club: its two input fields are cleared on each enable and read as
 * integers, and empty or unparsable text gives 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinClubPopup : MonoBehaviour
{
    [SerializeField]
    private InputField clubId;

    [SerializeField]
    private InputField agentId;

    public int ClubId
    {
        get
        {
            int clubIdValue = 0;
            int.TryParse(clubId.text, out clubIdValue);
            return clubIdValue;
        }
    }

    public int AgentId
    {
        get
        {
            int agentIdValue = 0;
            int.TryParse(agentId.text, out agentIdValue);
            return agentIdValue;
        }
    }

    private void OnEnable()
    {
        clubId.text = "";
        agentId.text = "";
    }
}
