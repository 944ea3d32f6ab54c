/// <summary>
/// Integer action ids for tournament messages, followed by reply codes read from a reply's code
/// field. The two groups reuse numbers, such as 2000 for both REGISTER and ALREADY_REGISTERED, so
/// each value is meaningful only in its own field.
/// </summary>
public class TournamentMessagesCodes
{
	public const int REGISTER = 2000;

	public const int UNREGISTER = 2001;

	public const int RE_BUY = 2003;

	public const int PING_T_HALL = 2004;

	public const int UPDATE_T_HALL = 2005;

	public const int PING_T_INFO = 2006;

	public const int UPDATE_T_INFO = 2007;

	public const int PING_T_STAGE = 2008;

	public const int UPDATE_T_STAGE = 2009;

	public const int START_WARNING = 2010;

	public const int INVITE_GAME = 2011;

	public const int TRANSITION_NEXT_STAGE = 2014;

	public const int DEFER_TOURNAMENT = 2017;

	public const int CANCEL_TOURNAMENT = 2018;

	public const int WIN_TOURNAMENT = 2019;

	public const int STAGE_FINISHED = 2020;

	public const int GENERAL_PING = 2021;

	/// <summary>
	/// Reply codes from here on; the register and rebuy handlers compare them with a reply's code
	/// field.
	/// </summary>
	public const int ALREADY_REGISTERED = 2000;

	public const int CAN_NOT_REGISTER = 2001;

	public const int TOURNAMENT_NOT_FOUND = 2003;

	public const int CLUB_AMOUNT_NOT_CHANGED = 2004;

	public const int NOT_REGISTERED = 2005;

	public const int STAGE_NOT_FOUND = 2006;

	public const int CAN_NOT_UNREGISTER_TOURNAMENT_STARTED = 2007;

	public const int REBUY_PERIOD_ENDED = 2008;

	public const int TOURNAMENT_IS_SOON = 1055;

	public const int OPPONENT_IN_TOURNAMENT = 1056;
}
