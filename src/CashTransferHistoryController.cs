using UnityEngine;

/// <summary>
/// The club's cash transfer history, for the club and role that EnterClub sets.
/// </summary>
public class CashTransferHistoryController : MonoBehaviour
{
    public string club_hash;
    public bool creator;
    public bool agent;
}
