/// <summary>
/// Reply to creating or joining a game. For success, content is the game id; the tournament fields
/// are filled only for code 1055.
/// </summary>
[System.Serializable]
public class NewGameDataMessage : GameMessageData
{
    public long content;

    public string tournament_name;
    public long tournament_id;
    public long tournament_start;
}
