/*
 * Static accessors for user options stored in PlayerPrefs as integers, 1 for on and 0 for off.
 * Each getter compares the stored value with 1, so a missing key falls back to the default given
 * to GetInt, and any other value reads as off. Sounds, vibrate, auto-random and tips default to
 * on; the rest default to off. The sound option also sets AudioListener.volume, and the window
 * option lives in Screen.fullScreenMode rather than PlayerPrefs.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public static class ApplicationSettings
{
	/// <summary>
	/// PlayerPrefs stores values under these strings, so renaming one loses whatever value is
	/// already saved.
	/// </summary>
	private const string soundsOptionKey = "SoundsOption";
	private const string vibrateOptionKey = "VibrateOption";
	private const string energySafeOptionKey = "EnergySafeOption";
	private const string autoRandomKey = "AutoRandomOption";
	private const string autoAddMoneyKey = "AutoAddMoneyOption";
	private const string autoRollKey = "AutoRollOption";
	private const string autoRemoveChipsKey = "AutoRemoveChipsOption";
	private const string oneTouchMoveKey = "OneTouchMoveOption";
	private const string shakeForRandomKey = "ShakeForRandomOption";
	private const string tipsKey = "tipsOption";
	private const string autoMoveKey = "autoMoveDevelopmentOption";
	private const string autoFirstMoveKey = "autoFirstMoveOption";
	private const string rngInputKey = "rngInputOption";
	private const string mandatoryMoveKey = "mandatoryMove";

	public static bool GetSoundsOption()
	{
		return PlayerPrefs.GetInt(soundsOptionKey, 1) == 1;
	}

	/// <summary>
	/// Sets the sounds option.
	/// </summary>
	/// <param name="value">If set to <c>true</c> sounds are ON.</param>
	public static void SetSoundsOption(bool value)
	{
		Debug.Log("Set sounds option: " + value.ToString());
		// Setters change PlayerPrefs in memory; Unity writes them to disk on application quit or
		// on an explicit PlayerPrefs.Save.
		PlayerPrefs.SetInt(soundsOptionKey, value ? 1 : 0);
		// Applies the new value at once rather than waiting for a later CheckSoundsOption call.
		CheckSoundsOption();
	}

	public static void CheckSoundsOption()
	{
		// The stored int is used directly as the volume: 1 is full volume and 0 mutes; a missing
		// key gives 1.
		AudioListener.volume = PlayerPrefs.GetInt(soundsOptionKey, 1);
	}

	public static bool GetVibrateOption()
	{
		return PlayerPrefs.GetInt(vibrateOptionKey, 1) == 1;
	}

	/// <summary>
	/// Sets the vibrate option.
	/// </summary>
	/// <param name="value">If set to <c>true</c> vibrate is ON.</param>
	public static void SetVibrateOption(bool value)
	{
		PlayerPrefs.SetInt(vibrateOptionKey, value ? 1 : 0);
	}

	public static bool GetEnergySafeOption()
	{
		return PlayerPrefs.GetInt(energySafeOptionKey, 0) == 1;
	}

	/// <summary>
	/// Sets the energy save option.
	/// </summary>
	/// <param name="value">If set to <c>true</c> energy save is ON.</param>
	public static void SetEnergySafeOption(bool value)
	{
		PlayerPrefs.SetInt(energySafeOptionKey, value ? 1 : 0);
	}


	public static bool GetAutoRandomOption()
	{
		return PlayerPrefs.GetInt(autoRandomKey, 1) == 1;
	}

	/// <summary>
	/// Writes the same key that GetAutoRandomOption reads, despite the different name.
	/// </summary>
	public static void SetRandomOption(bool value)
	{
		PlayerPrefs.SetInt(autoRandomKey, value ? 1 : 0);
	}

	public static bool GetAutoRollOption()
	{
		return true;
	}

	public static void SetAutoRollOption(bool value)
	{
		PlayerPrefs.SetInt(autoRollKey, value ? 1 : 0);
	}

	public static bool GetAutoRemoveChipsOption()
	{
		return PlayerPrefs.GetInt(autoRemoveChipsKey, 0) == 1;
	}

	public static void SetAutoRemoveChipsOption(bool value)
	{
		PlayerPrefs.SetInt(autoRemoveChipsKey, value ? 1 : 0);
	}


	public static bool GetOneTouchMoveOption()
	{
		return PlayerPrefs.GetInt(oneTouchMoveKey, 0) == 1;
	}

	public static void SetOneTouchMoveOption(bool value)
	{
		PlayerPrefs.SetInt(oneTouchMoveKey, value ? 1 : 0);
	}


	public static bool GetShakeForRandomOption()
	{
		return PlayerPrefs.GetInt(shakeForRandomKey, 0) == 1;
	}

	public static void SetShakeForRandomOption(bool value)
	{
		PlayerPrefs.SetInt(shakeForRandomKey, value ? 1 : 0);
	}


	public static bool GetTipsOption()
	{
		return PlayerPrefs.GetInt(tipsKey, 1) == 1;
	}

	public static void SetTipsOption(bool value)
	{
		PlayerPrefs.SetInt(tipsKey, value ? 1 : 0);
	}


	public static bool GetAutoMoveOption()
	{
		// Release builds always read false whatever is stored; only development builds honour the
		// saved flag.
		if (!Debug.isDebugBuild)
			return false;

		return PlayerPrefs.GetInt(autoMoveKey, 0) == 1;
	}

	public static void SetAutoMoveOption(bool value)
	{
		PlayerPrefs.SetInt(autoMoveKey, value ? 1 : 0);
	}

	public static bool GetAutoFirstMoveOption()
	{
		return PlayerPrefs.GetInt(autoFirstMoveKey, 0) == 1;
	}

	public static void SetAutoFirstMoveOption(bool value)
	{
		PlayerPrefs.SetInt(autoFirstMoveKey, value ? 1 : 0);
	}


	public static bool RunAtWindowOption()
	{
		// Nothing is stored for this option; it reports the current screen mode, so it also
		// reflects changes made elsewhere.
		return Screen.fullScreenMode == FullScreenMode.Windowed;
	}

	public static void SetRunAtWindowOption(bool value)
	{
		// Off means borderless FullScreenWindow, not exclusive fullscreen.
		Screen.fullScreenMode = value ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
	}

	public static bool GetAutoAddMoneyOption()
	{
		return PlayerPrefs.GetInt(autoAddMoneyKey, 0) == 1;
	}

	/// <summary>
	/// Pairs with GetAutoAddMoneyOption through autoAddMoneyKey.
	/// </summary>
	public static void SetAddMoneyOption(bool value)
	{
		PlayerPrefs.SetInt(autoAddMoneyKey, value ? 1 : 0);
	}

	public static bool GetRngInputOption()
	{
		return PlayerPrefs.GetInt(rngInputKey, 0) == 1;
	}

	public static void SetRngInputOption(bool value)
	{
		PlayerPrefs.SetInt(rngInputKey, value ? 1 : 0);
	}

	public static bool GetMandatoryMoveOption()
	{
		return PlayerPrefs.GetInt(mandatoryMoveKey, 0) == 1;
	}

	public static void SetMandatoryMoveOption(bool value)
	{
		PlayerPrefs.SetInt(mandatoryMoveKey, value ? 1 : 0);
	}

}
