/*
 * Shows the two-dice UI. RotateAll turns on the "HasDice" animator flag and re-throws each die
 * only when its shown number changes, placing it at a random spot on its own side. Hide clears
 * both numbers, so the next RotateAll always animates both dice.
 */
using UnityEngine;

namespace HighLowGame
{
    public class DiceController : MonoBehaviour
    {
        [SerializeField]
        Animator diceUIAnimator;

        [SerializeField]
        Dice dice1;

        [SerializeField]
        Dice dice2;


        public void RotateAll(int d1, int d2)
        {
            diceUIAnimator.SetBool("HasDice", true);
            gameObject.SetActive(true);

            // A die already showing d1 is left alone, so repeated calls with the same roll cause
            // no re-animation. dice1 lands at x between -2 and -1.5 and y between -0.5 and 0.5,
            // keeping its z. The integer Random.Range excludes its max, so the second Rotate
            // argument is 0 or 1 here and 2 or 3 for dice2.
            if (dice1.Number == null || dice1.Number.Value != d1)
            {
                Vector3 diceLocalPos = dice1.transform.localPosition;
                dice1.transform.localPosition = new Vector3(UnityEngine.Random.Range(-1.5f, -2f), UnityEngine.Random.Range(-0.5f, 0.5f), diceLocalPos.z);
                dice1.Rotate(new DiceNumber(d1), UnityEngine.Random.Range(0, 2));
            }

            if (dice2.Number == null || dice2.Number.Value != d2)
            {
                Vector3 diceLocalPos = dice2.transform.localPosition;
                dice2.transform.localPosition = new Vector3(UnityEngine.Random.Range(1.5f, 2f), UnityEngine.Random.Range(-0.5f, 0.5f), diceLocalPos.z);
                dice2.Rotate(new DiceNumber(d2), UnityEngine.Random.Range(2, 4));
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            dice1.Number = null;
            dice2.Number = null;
            diceUIAnimator.SetBool("HasDice", false);
        }
    }
}
