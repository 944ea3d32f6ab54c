/*
 * Covers the path from a cold start to the main menu: the country list read from
 * mobile_formats_eng.json, phone entry and SMS code check, a returning user's stored hash, and the
 * Escape quit dialog. Each test restarts the client with Game.Start, which can seed PlayerPrefs
 * through its prepare callback before the menu scene runs. Formats and Format mirror the JSON file
 * only as far as JsonUtility needs for the country names.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs from the start to the main menu, run through the menu scene as the start declares it.
/// </summary>
public class LoginTests
{
    [Fact]
    public void StartWithoutLoginShowsCountriesAndPhoneField()
    {
        Game.Start();
        Assert.True(Game.Shows("CountrySelectionList/selectedCountryText \"Russia\""));
        string screen = EngineHost.Screen();
        // Every country in the formats file must show up as a list row, named after that country.
        var formats = File.ReadAllText(Path.Combine(Resources.Root, "mobile_formats_eng.json"));
        foreach (var format in JsonUtility.FromJson<Formats>(formats).formats)
        {
            Assert.Contains("content/" + format.name + "/nameText \"" + format.name + "\"", screen);
        }
        Assert.Contains("codeInputField [input \"7\"]", screen);
        Assert.Contains("sendSmsButton [button] (disabled)", screen);

        // A restart with the stored language set to Russian shows the default country under its
        // localized name.
        Game.Start(prepare: folder => PlayerPrefs.SetInt("Language", (int)Languages.Russian));
        Assert.True(Game.Shows("CountrySelectionList/selectedCountryText \"Россия\""));
    }

    [Fact]
    public void SignInByPhoneOpensTheMainMenu()
    {
        Game.Start();
        Game.Shows("content/Ukraine");
        Game.Do("tap Ukraine");
        Assert.True(Game.Shows("codeInputField [input \"380\"]"));
        Game.Do("type numberInputField 501112233");
        // Emptying the number must disable sending again.
        Game.Do("type numberInputField ");
        Assert.True(Game.Shows("sendSmsButton [button] (disabled)"));
        Game.Do("type numberInputField 501112233");
        Game.Do("tap sendSmsButton");
        string code = Game.SmsCode("+380501112233");
        Assert.True(Game.Shows("acceptCodeButton"));

        // Picks a code that surely differs from the real one: 1111 when the real code is 0000,
        // otherwise 0000.
        Game.Do("type smsInput/codeInputField " + (code == "0000" ? "1111" : "0000"));
        Game.Do("tap acceptCodeButton");
        Assert.True(Game.Shows("InfoPopup/messageText \"" + ResponseCodesMessages.messages[ResponseCodes.WRONG_SMS_CODE] + "\""));
        Game.Do("tap okButton");

        Game.Do("type smsInput/codeInputField " + code);
        Game.Do("tap acceptCodeButton");
        Assert.True(Game.Shows("MainBottomMenuScreen/storeButton"));
        Assert.Contains("TopPanelScreen/goldButton", EngineHost.Screen());
        Assert.False(string.IsNullOrEmpty(UserInfo.UserHash));
        // Profile data arrives after the menu shows, so id and goods are polled for up to 10 s.
        Assert.True(EngineHost.RunUntil(() => UserDataManager.Instance.id != 0 && UserDataManager.Instance.userGoods != null, 10));
        Assert.Equal("+380501112233", UserDataManager.Instance.phone);
        Assert.Equal(0, UserDataManager.Instance.TimeBanksCount);
    }

    [Fact]
    public void ReturningUserGoesStraightToTheMenuAndUnknownOneBackToLogin()
    {
        string hash = Game.SignUp("+79005550001");
        Game.Start(prepare: folder => PlayerPrefs.SetString("user_hash", hash));
        Assert.True(Game.Shows("InfoPopup/headerText \"Reward\""));
        Assert.True(Game.Shows("MainBottomMenuScreen/storeButton"));
        Assert.DoesNotContain("LoginScreen", EngineHost.Screen());

        // An unknown hash is refused; after the popup the stored key must be gone and the login
        // screen back.
        Game.Start(prepare: folder => PlayerPrefs.SetString("user_hash", "no-such-user"));
        Assert.True(Game.Shows("InfoPopup/messageText \"" + LocalizationManager.LangDictionary["NotAuthorized"] + "\""));
        Game.Do("tap okButton");
        Assert.False(PlayerPrefs.HasKey("user_hash"), PlayerPrefs.GetString("user_hash"));
        Assert.True(Game.Shows("sendSmsButton"));
    }

    [Fact]
    public void EscapeAsksToQuitAndASecondEscapeCloses()
    {
        Game.Start();
        Game.Do("key Escape");
        Assert.True(Game.Shows("ConfirmDialog/messageText \"" + LocalizationManager.LangDictionary["Different.SureExitApplication"] + "\""));
        // A second Escape closes the dialog rather than quitting.
        Game.Do("key Escape");
        Assert.True(EngineHost.RunUntil(() => !EngineHost.Screen().Contains("ConfirmDialog"), 2));
        Assert.False(EngineHost.QuitRequested);

        Game.Do("key Escape");
        // Only the confirm button sets QuitRequested.
        Game.Do("tap confirmButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [System.Serializable]
    private class Formats
    {
        /// <summary>
        /// Matches the file's top-level array; only each entry's name is read.
        /// </summary>
        public Format[] formats;
    }

    [System.Serializable]
    private class Format
    {
        public string name;
    }
}
