using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The info panel of a club: its avatar, name, id, description, percent and the user's role in it.
/// </summary>
public class ClubInfo : MonoBehaviour
{
    [SerializeField] private AvatarLoader avatarLoader;
    [SerializeField] private Text nameText;
    [SerializeField] private Text idText;
    [SerializeField] private Text infoText;
    [SerializeField] private Text percentText;
    [SerializeField] private GameObject creatorIcon;
    [SerializeField] private GameObject agentIcon;

    public void SetDefaultState()
    {
        FillInfo(null, "", "", "", 0, false, false);
        percentText.text = "";
    }

    public void FillInfo(string avatar, string name, string idText, string info, int percent, bool isCreator, bool isAgent)
    {
        avatarLoader.LoadAvatar(avatar);
        nameText.text = name;
        this.idText.text = idText;
        infoText.text = info;
        percentText.text = percent + "%";
        creatorIcon.SetActive(isCreator);
        agentIcon.SetActive(isAgent);
    }
}
