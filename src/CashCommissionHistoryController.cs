using UnityEngine;

/// <summary>
/// The club's commission history, for its creator and agents.
/// </summary>
public class CashCommissionHistoryController : MonoBehaviour
{
    public string club_hash;
    public bool creator;
    public bool agent;
}
