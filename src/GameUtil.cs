using System.Collections.Generic;
using System.Linq;
using ShortBackgammon;
using UnityEngine;

public static class GameUtil
{
	/// <summary>
	/// Each decimal digit becomes one die: 53 gives [5, 3]. Zero gives null.
	/// </summary>
	public static int[] GetDices(int value)
	{
		if (value == 0)
		{
			return null;
		}
		string text = value.ToString();
		int[] array = new int[text.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = int.Parse(text[i].ToString());
		}
		return array;
	}

	/// <summary>
	/// Returns an empty list rather than null for zero.
	/// </summary>
	public static List<DiceNumber> GetDiceNumbers(int value)
	{
		List<DiceNumber> list = new List<DiceNumber>();
		if (value == 0)
		{
			return list;
		}
		int[] dices = GetDices(value);
		foreach (int number in dices)
		{
			list.Add(new DiceNumber(number));
		}
		return list;
	}

	public static void SetLastClubId(long clubId)
	{
		// Stored as a string because PlayerPrefs has no long setter. Only this setter calls Save.
		PlayerPrefs.SetString("lastClubId", clubId.ToString());
		PlayerPrefs.Save();
	}

	public static long GetLastClubId()
	{
		// Returns 0 when no club was ever saved.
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
		// Returns 0 when the key was never set, and GetLBMatchPoints does the same.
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
			// Returns null when the key is missing or the stored text is empty.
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
	/// Returns 1 if the losing colour has a chip at -1. Otherwise it returns 3 if a chip sits at -2
	/// or in the other player's house indices, and 2 otherwise. A chip at -1 wins over the other
	/// conditions.
	/// </summary>
	public static int GetPlayerLossFactor(ShortBackgammonGame game, bool firstPlayerLose)
	{
		int num = ((!firstPlayerLose) ? 1 : 0);
		int[] array = ((!firstPlayerLose) ? game.boardData.firstPlayerHouseIndices : game.boardData.secondPlayerHouseIndices);
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		foreach (ChipData chipsDatum in game.boardData.chipsData)
		{
			if (chipsDatum.chipColor != num)
			{
				continue;
			}
			if (chipsDatum.cellIndex == -2)
			{
				flag3 = true;
			}
			if (!flag && chipsDatum.cellIndex == -1)
			{
				flag = true;
			}
			if (!flag2 && array.Contains(chipsDatum.cellIndex))
			{
				flag2 = true;
			}
		}
		if (flag)
		{
			return 1;
		}
		if (flag2 || flag3)
		{
			return 3;
		}
		return 2;
	}

	/// <summary>
	/// Returns 1 if the losing colour has any chip at -1, and 2 otherwise.
	/// </summary>
	public static int GetPlayerLossFactor(LongBackgammonGame game, bool firstPlayerLose)
	{
		int num = ((!firstPlayerLose) ? 1 : 0);
		bool flag = false;
		foreach (ChipData chipsDatum in game.boardData.chipsData)
		{
			if (chipsDatum.chipColor == num && !flag && chipsDatum.cellIndex == -1)
			{
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			return 2;
		}
		return 1;
	}
}
