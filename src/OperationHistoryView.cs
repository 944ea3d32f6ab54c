using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The common part of the operation sub-views of ClubOperationHistoryItem: what the operation is,
/// its details, its date (ts in milliseconds since the Unix epoch, UTC), the signed amount and the
/// balance after it.
/// </summary>
public abstract class OperationHistoryView : MonoBehaviour
{
    [SerializeField] private Text headerText;
    [SerializeField] private Text detailsText;
    [SerializeField] private Text dateText;
    [SerializeField] private Text amountText;
    [SerializeField] private Text balanceText;

    protected void Show(string header, string details, string ts, float amount, float balance)
    {
        headerText.text = header;
        detailsText.text = details;
        dateText.text = new DateTime(1970, 1, 1).AddSeconds(Convert.ToDouble(ts) / 1000).ToString("dd-MM-yyyy\nHH:mm:ss");
        amountText.text = (amount > 0 ? "+" : "-") + Math.Abs(Math.Round(amount, 2));
        amountText.color = amount > 0 ? Color.green : Color.red;
        balanceText.text = Math.Round(balance, 2).ToString();
    }

    protected static string Game(int gameType, long gameId)
    {
        return "game " + gameType + " #" + gameId;
    }
}
