/*
 * JSON shapes for the login response. The ServerResponse base is extended with a content block
 * that carries the new user hash, the rabbit_* credentials, the allowed game types, and the game,
 * club, currency, points and tournament fields.
 */
using System;

[Serializable]
public class SetLoginTimeResponse : ServerResponse
{
	public SetLoginTimeResponseContent content;
}
[Serializable]
public class SetLoginTimeResponseContent
{
	public string user_hash = "";

	public string rabbit_user = "";

	public string rabbit_pass = "";

	public string rabbit_queue = "";

	public int[] game_types;

	public long game_id;

	public long club_id;

	public int game_type;

	public int currency;

	public int matchPoints;

	public long tournamentId;

	public long tournamentStart;

	public string tournamentName = "";
}
