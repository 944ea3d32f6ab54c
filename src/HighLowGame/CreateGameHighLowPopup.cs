using System.Globalization;
using UnityEngine.UI;

namespace HighLowGame
{
    /// <summary>
    /// Creates a HighLow game, with one input for each parameter of
    /// RalvevexLobbyMessagesHandler.CreateGame.
    /// </summary>
    public class CreateGameHighLowPopup : PopupComponent
    {
        public InputField rateInput;
        public InputField movesCountInput;
        public CurrencyToggle currencyToggle;
        public Button createButton;

        private void Start()
        {
            createButton.onClick.AddListener(CreateGame);
        }

        private void Update()
        {
            // Create stays disabled until the typed rate and moves are positive.
            createButton.interactable = float.TryParse(rateInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float rate) && rate > 0
                && int.TryParse(movesCountInput.text, out int movesCount) && movesCount > 0;
        }

        private void CreateGame()
        {
            float.TryParse(rateInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float rate);
            int.TryParse(movesCountInput.text, out int movesCount);
            FindObjectOfType<RalvevexLobbyMessagesHandler>().CreateGame(rate, movesCount, currencyToggle.SelectedCurrency);
            Hide();
        }
    }
}
