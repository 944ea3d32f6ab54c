/*
 * A scroller cell for one transfer record. It shows the other party, the time, the signed amount
 * and the balance that followed. The counterpart is the initiator unless the initiator is the
 * current user, in which case it is the referal. A counterpart id of 0 is shown as the localized
 * "Platform" with a blank ID.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

using System;

public class TransferUIView : EnhancedScrollerCellView
{
    public AvatarLoader avatarLoader;
    public Text NameText;
    public Text headerText;
    public Text idText;
    public Text DateTimeText;
    public Text AmountText;
    public Text balanceAmount;

    public void Init(string ts, string avatar, float amount, float final_balance, long initiator_id, string name, string referal_avatar, long referal_id, string referal_name)
    {
        // For example, with the current user id 7, initiator 7 and referal 12, the counterpart is
        // 12 and referal_name is shown.
        bool initiatorIsCounterpart = initiator_id != UserDataManager.Instance.id;

        long counterpartId = initiatorIsCounterpart ? initiator_id : referal_id;

        headerText.text = (amount > 0 ? LocalizationManager.LangDictionary["Return2"] : LocalizationManager.LangDictionary["Issued"]);
        NameText.text = (counterpartId == 0) ? LocalizationManager.LangDictionary["Platform"] : (initiatorIsCounterpart ? name : referal_name);
        idText.text = (counterpartId == 0) ? "" : LocalizationManager.LangDictionary["TopMenu.ParticipantID"] + counterpartId;

        // ts holds milliseconds since the Unix epoch as a string. For example "1500" gives 1.5
        // seconds past it. The date is shown above the time on a second line.
        DateTime readDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
        readDateTime = readDateTime.AddSeconds(Convert.ToDouble(ts) / 1000);

        DateTimeText.text = readDateTime.ToString("dd-MM-yyyy" + "\n" + "HH:mm:ss");

        balanceAmount.text = Math.Round(final_balance, 2).ToString();

        // Abs after Round leaves the prefix as the only sign, for example -3.456 gives "-3.46". An
        // amount of 0 takes the negative branch, giving "-0" in red under the "Issued" header.
        AmountText .text = amount>0?("+"+ Math.Abs(Math.Round(amount, 2))): ("-"+ Math.Abs(Math.Round(amount, 2)));
        AmountText.color = (amount > 0) ? Color.green : Color.red;
        // Cleared first so a reused cell does not keep the previous avatar while the new one
        // loads; the path is cleared too, or the same avatar would not be loaded again.
        avatarLoader.LoadAvatar(null);
        avatarLoader.avatarPath = null;
        avatarLoader.LoadAvatar(initiatorIsCounterpart ? avatar : referal_avatar);
    }
}
