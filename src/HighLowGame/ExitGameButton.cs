/*
 * Wires the attached Button's click to ExitGameButtonAction on the first GameController found in
 * the scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HighLowGame
{
    public class ExitGameButton : MonoBehaviour
    {
        void Start()
        {
            GetComponent<Button>().onClick.AddListener(Exit);
        }

        private void Exit()
        {
            FindObjectOfType<GameController>().ExitGameButtonAction();
        }
    }
}
