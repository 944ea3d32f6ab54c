using UnityEngine;

/// <summary>
/// The club's operation history (ClubsScreenController.clubOperationHistory).
/// </summary>
public class ClubOperationHistory : MonoBehaviour
{
}
