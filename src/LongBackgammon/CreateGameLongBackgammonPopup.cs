using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace LongBackgammon
{
    /// <summary>
    /// Creates a long backgammon game, with one input for each parameter of
    /// LongBackgammonLobbyMessageHandler.CreateGame.
    /// </summary>
    public class CreateGameLongBackgammonPopup : PopupComponent
    {
        public InputField rateInput;
        public InputField rateFactorInput;
        public Toggle beaverToggle;
        public Toggle privateGameToggle;
        public CurrencyToggle currencyToggle;
        public InputField pointsInput;
        public Button createButton;

        private void Start()
        {
            createButton.onClick.AddListener(CreateGame);
        }

        private void Update()
        {
            // Create stays disabled until the typed rate is positive, as in the short game's popup.
            createButton.interactable = float.TryParse(rateInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float rate) && rate > 0;
        }

        private void CreateGame()
        {
            float.TryParse(rateInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float rate);
            int.TryParse(rateFactorInput.text, out int rateFactor);
            int.TryParse(pointsInput.text, out int points);
            // The game scene reads the match length of the game it enters, as after a join.
            GameUtil.SetLBMatchPoints(points);
            FindObjectOfType<LongBackgammonLobbyMessageHandler>().CreateGame(rate, rateFactor, beaverToggle.isOn, privateGameToggle.isOn, currencyToggle.SelectedCurrency, points);
            Hide();
        }
    }
}
