using UnityEngine;

/// <summary>
/// Replenishing the user's balance in the club that EnterClub sets.
/// </summary>
public class Replenishment : MonoBehaviour
{
    public string club_hash;
}
