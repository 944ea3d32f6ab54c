/*
 * Serializable tournament id, start and name, parsed from PlayerPrefs by GameUtil.
 */
using System;

[Serializable]
public class TimerTournamentData
{
	public long tournamentId;

	public long tournamentStart;

	public string tournamentName = "";
}
