using System;

/// <summary>
/// Fields every queue message carries; AMQPMessagesMainHandler routes by action_id and game_type.
/// </summary>
[Serializable]
public class BaseMessageData
{
    public int action_id;
    public int game_type;
    public long current_server_time;
    public string user_hash = "";
}
