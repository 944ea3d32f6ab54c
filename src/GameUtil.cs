/*
 * Shared game helpers. They split an int into decimal digits used as dice values and persist the
 * last club, currency, match points, timer-tournament data and win-message data in PlayerPrefs.
 * They also compute a loss multiplier from where the loser's chips ended.
 */
using System.Collections.Generic;
using System.Linq;
using ShortBackgammon;
using UnityEngine;

public static class GameUtil
{
	/// <summary>
	/// Each decimal digit becomes one entry, so 35 gives [3, 5] and 1 gives [1]. Zero returns null
	/// rather than [0].
	/// </summary>
	public static int[] GetDices(int value)
	{
		if (value == 0)
		{
			return null;
		}
		string digits = value.ToString();
		int[] dices = new int[digits.Length];
		for (int i = 0; i < dices.Length; i++)
		{
			dices[i] = int.Parse(digits[i].ToString());
		}
		return dices;
	}

	public static List<DiceNumber> GetDiceNumbers(int value)
	{
		List<DiceNumber> diceNumbers = new List<DiceNumber>();
		// Zero is handled first because GetDices returns null for it, and the foreach below cannot
		// iterate null.
		if (value == 0)
		{
			return diceNumbers;
		}
		foreach (int number in GetDices(value))
		{
			diceNumbers.Add(new DiceNumber(number));
		}
		return diceNumbers;
	}

	public static void SetLastClubId(long clubId)
	{
		PlayerPrefs.SetString("lastClubId", clubId.ToString());
		PlayerPrefs.Save();
	}

	public static long GetLastClubId()
	{
		// The value is stored as a string because PlayerPrefs has no long setter; "0" is the
		// default when nothing was saved.
		return long.Parse(PlayerPrefs.GetString("lastClubId", "0"));
	}

	public static void SetLastGameCurrency(int currencyCode)
	{
		PlayerPrefs.SetInt("lastGameCurrency", currencyCode);
	}

	public static int GetLastGameCurrency()
	{
		return PlayerPrefs.GetInt("lastGameCurrency", GameCurrencyCode.GOLD);
	}

	public static void SetSBMatchPoints(int points)
	{
		PlayerPrefs.SetInt("lastMatchPoints", points);
	}

	public static int GetSBMatchPoints()
	{
		return PlayerPrefs.GetInt("lastMatchPoints");
	}

	public static void SetLBMatchPoints(int points)
	{
		PlayerPrefs.SetInt("lastLongMatchPoints", points);
	}

	public static int GetLBMatchPoints()
	{
		return PlayerPrefs.GetInt("lastLongMatchPoints");
	}

	public static void SetTimerTournamentData(string data)
	{
		PlayerPrefs.SetString("TimerTournamentData", data);
	}

	public static TimerTournamentData GetTimerTournamentData()
	{
		if (PlayerPrefs.HasKey("TimerTournamentData"))
		{
			string text = PlayerPrefs.GetString("TimerTournamentData");
			// An empty stored string yields null instead of being parsed.
			return (!string.IsNullOrEmpty(text)) ? JsonUtility.FromJson<TimerTournamentData>(text) : null;
		}
		return null;
	}

	public static void SetWinMessageData(string data)
	{
		PlayerPrefs.SetString("WinMessageData", data);
	}

	public static string GetWinMessageData()
	{
		return PlayerPrefs.GetString("WinMessageData");
	}

	/// <summary>
	/// Returns 1 if any loser chip is at cell -1. Otherwise it returns 3 if one is at cell -2 or on
	/// one of the winner's house indices, and 2 if not. Chip colour 0 is the loser when
	/// firstPlayerLose is true.
	/// </summary>
	public static int GetPlayerLossFactor(ShortBackgammonGame game, bool firstPlayerLose)
	{
		int loserColor = firstPlayerLose ? 0 : 1;
		int[] winnerHouseIndices = firstPlayerLose ? game.boardData.secondPlayerHouseIndices : game.boardData.firstPlayerHouseIndices;
		bool anyBorneOff = false;
		bool anyInWinnerHouse = false;
		bool anyOnBar = false;
		foreach (ChipData chipData in game.boardData.chipsData)
		{
			if (chipData.chipColor != loserColor)
			{
				continue;
			}
			if (chipData.cellIndex == -2)
			{
				anyOnBar = true;
			}
			if (!anyBorneOff && chipData.cellIndex == -1)
			{
				anyBorneOff = true;
			}
			if (!anyInWinnerHouse && winnerHouseIndices.Contains(chipData.cellIndex))
			{
				anyInWinnerHouse = true;
			}
		}
		// The check order matters: one chip at -1 gives 1 even when other loser chips sit at -2 or
		// in the winner's house.
		if (anyBorneOff)
		{
			return 1;
		}
		if (anyInWinnerHouse || anyOnBar)
		{
			return 3;
		}
		return 2;
	}

	/// <summary>
	/// This variant has only two outcomes. It returns 1 if any loser chip is at cell -1 and 2
	/// otherwise, and the loop stops at the first such chip.
	/// </summary>
	public static int GetPlayerLossFactor(LongBackgammonGame game, bool firstPlayerLose)
	{
		int loserColor = firstPlayerLose ? 0 : 1;
		bool anyBorneOff = false;
		foreach (ChipData chipData in game.boardData.chipsData)
		{
			if (chipData.chipColor == loserColor && !anyBorneOff && chipData.cellIndex == -1)
			{
				anyBorneOff = true;
				break;
			}
		}
		if (!anyBorneOff)
		{
			return 2;
		}
		return 1;
	}
}
