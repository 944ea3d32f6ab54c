/*
 * Shows one of three looks on an add-money button and passes each click to the scene's
 * GameController. Setting State toggles the check mark, picks the localized label and sets the
 * opacity. State has no getter.
 */
using UnityEngine;
using UnityEngine.UI;
namespace HighLowGame
{
    public class AddMoneyButton : MonoBehaviour
    {
        public GameObject checkImage;
        public Text buttonText;
        public CanvasGroup canvasGroup;

        AddMoneyButtonState _state;

        /// <summary>
        /// AutoMove shows the check mark and the AutoBuy label, and any other state shows ToBuy.
        /// Only Off lowers the alpha, to 0.5, and it changes opacity alone, not the group's
        /// interactable flag.
        /// </summary>
        public AddMoneyButtonState State
        {
            set
            {
                _state = value;
                checkImage.SetActive(_state == AddMoneyButtonState.AutoMove);
                buttonText.text = _state == AddMoneyButtonState.AutoMove ? LocalizationManager.LangDictionary["AutoBuy"] : LocalizationManager.LangDictionary["ToBuy"];
                canvasGroup.alpha = _state == AddMoneyButtonState.Off ? 0.5f : 1.0f;
            }
        }

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }

        /// <summary>
        /// The GameController is found by a scene search on every click, not held as a reference.
        /// </summary>
        private void Click()
        {
            FindObjectOfType<GameController>().AddMoney();            
        }
    }
}
