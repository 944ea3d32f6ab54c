/*
 * Serializable payloads that JsonUtility converts to and from the JSON of tournament AMQP
 * messages. Outgoing requests extend BaseMessageData with ids, and replies pair a success flag and
 * code with a content object. JsonUtility maps public fields by name, so the field names must
 * match the JSON keys exactly.
 */
using System;

[Serializable]
public class RegisterTournamentMessageData : BaseMessageData
{
	public long tournament_id;

	public long club_id;
}
[Serializable]
public class TournamentHallMessagesData : BaseMessageData
{
	public Tournament[] content;

	public bool success;

	public int code;
}
[Serializable]
public class TournamentInfoMessageData : BaseMessageData
{
	public Tournament content;

	public bool success;

	public int code;
}
[Serializable]
public class TournamentPing : BaseMessageData
{
	public long tournament_id;

	public long stage_id;

	public bool send_data;
}
[Serializable]
public class TournamentStagePingMessageData : BaseMessageData
{
	public TournamentStage content;

	public bool success;

	public int code;
}
/// <summary>
/// Parsed for start warnings, stage transitions, delays and cancellations, and each handler reads a
/// different subset of the reminder fields.
/// </summary>
public class TournamentReminderRecievedData : BaseMessageData
{
	public TournamentReminderData content;
}
[Serializable]
public class TournamentReminderData
{
	public int game_type;

	public long tournament_id;

	public long club_id;

	public string tournamentName = "";

	public long ts_start;

	public long stageStartTime;

	/// <summary>
	/// 1 may open the confirm dialog, 0 triggers the gong and the last reminder, and any other
	/// value shows a plain reminder popup.
	/// </summary>
	public int inviteNumber;

	public int stage;

	public int stageId;

	public bool freeRoll;
}
[Serializable]
public class TournamentInvitationRecievedData : BaseMessageData
{
	public TournamentInvitationData content;
}
[Serializable]
public class TournamentInvitationData
{
	public int game_type;

	public long tournament_id;

	public long game_id;

	public int currency;

	public int matchPoints;
}
[Serializable]
public class WinMessageData
{
	public WinMessageDataContent content;

	public int game_type;

	public int action_id;

	public long current_server_time;

	public string user_hash = "";
}
[Serializable]
public class WinMessageDataContent
{
	public string tournamentName;

	public long tournamentId;

	public long clubId;

	/// <summary>
	/// During a game, places 1 and 2 open the prize popup and other places are stored as raw JSON.
	/// </summary>
	public int placeNumber;

	public float amountPrize;

	public long ticketNumber;

	public string ticketTournamentName;

	public long ticketTournamentId;

	public long ticketTournamentStartTime;

	public int gameType;
}
[Serializable]
public class RebuyStartedInfo : BaseMessageData
{
	public RebuyStartedInfoContent content;
}
[Serializable]
public class RebuyStartedInfoContent
{
	public string tournamentName;

	public long tournamentId;

	/// <summary>
	/// Zero means no rebuy, and the menu popup then announces the next tour instead.
	/// </summary>
	public int costReBuy;

	public int finishedStageId;

	public bool playerLose;

	public long drawStartTime;
}
[Serializable]
public class RebuyDoneMessageData : BaseMessageData
{
	/// <summary>
	/// Shown after the Tour label in the rebuy success popup.
	/// </summary>
	public int content;

	public int code;

	public bool success;
}
[Serializable]
public class TournamentRegisterResponse
{
	public bool success;

	public int code;

	public string content;

	public string tournament_name;

	public long tournament_id;

	public long tournamentStart;
}
