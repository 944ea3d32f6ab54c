using System;

/// <summary>
/// One operation of the club's operation history, as the server sends it; operation_type picks its
/// sub-view in ClubOperationHistoryItem.
/// </summary>
[Serializable]
public class ClubOperationHistoryData
{
    public int operation_type;
    public string ts;
    public string avatar;
    public float amount;
    public float final_balance;
    public long initiator_id;
    public string name;
    public string referal_avatar;
    public long referal_id;
    public string referal_name;
    public int game_type;
    public long game_id;
    public long tournament_id;
    public long subclub_id;
    public long ticket_number;
}
