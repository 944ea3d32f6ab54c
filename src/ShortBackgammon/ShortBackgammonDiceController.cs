/*
 * Drives the four dice shown on the board. dice1 and dice2 are the first player's pair, and dice3
 * and dice4 are the second player's pair. UpdateDiceView chooses what to show from the game state.
 * During FirstMoveDiceGeneration it shows one die per side for the opening roll, or hides
 * everything while rng_result is 0. In other states it hides the idle side's pair and rolls the
 * moving side's pair. The local player's dice are placed around x = 10 and the opponent's around x
 * = -7.4. Dice still usable stay opaque, and used ones turn transparent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ShortBackgammon
{

    public class ShortBackgammonDiceController : MonoBehaviour
    {
        [SerializeField] private Dice dice1;
        [SerializeField] private Dice dice2;
        [SerializeField] private Dice dice3;
        [SerializeField] private Dice dice4;

        float leftXPosition = -7.4f;
        float rightXPosition = 10f;

        /// <summary>
        /// Last opening-roll value shown. 0 means none, so repeated updates with the same value are
        /// not animated again.
        /// </summary>
        int previousNumbers = 0;
        public bool firstPlayerIsMoving = false;

        private void Start()
        {
            gameObject.SetActive(false);
            transform.position = Vector3.zero;
        }

        public void UpdateDiceView(BackgammonGame game, bool localPlayerInitiator)
        {
            var rngResult = game.gameRngData.rng_result;
            var diceNumbers = game.diceNumbers;
            // The mover is refreshed only in PlayerMove. Doubling or dice-generation states reuse
            // the last known side.
            if (game.gameState == GameState.PlayerMove)
                firstPlayerIsMoving = game.firstPlayerIsMoving;
            if (game.gameState == GameState.FirstMoveDiceGeneration)
            {
                if (rngResult == 0)
                {
                    HideDice();
                }
                else
                {
                    RotateMoveSelectionDices(rngResult, localPlayerInitiator);
                }
            }
            else if (firstPlayerIsMoving)
            {
                HideSecondPlayerDice();
                RotateFirstPlayerDices(rngResult, diceNumbers, firstPlayerIsMoving, localPlayerInitiator);
            }
            else
            {
                HideFirstPlayerDice();
                RotateSecondPlayerDices(rngResult, diceNumbers, firstPlayerIsMoving, localPlayerInitiator);
            }
        }

        /// <summary>
        /// Only fades dice, never restores them. Example: a pair showing 3 and 5 with
        /// availablesDice [5] fades the 3. An empty list fades both dice.
        /// </summary>
        public void SetDicesTransparent(bool movingPlayerIsFirst, List<int> availablesDice)
        {
            Dice d1 = movingPlayerIsFirst ? dice1 : dice3;
            Dice d2 = movingPlayerIsFirst ? dice2 : dice4;
            // Leaves the dice untouched while either one has not been given a number yet.
            if (d1.Number == null || d2.Number == null)
                return;
            bool firstDiceAvailable = false;
            bool secondDiceAvailable = false;
            if (availablesDice.Count == 0)
            {
                d1.Transparent(movingPlayerIsFirst);
                d2.Transparent(movingPlayerIsFirst);
                return;
            }
            foreach (int item in availablesDice)
            {
                if (d1.Number.Value == item)
                    firstDiceAvailable = true;
                if (d2.Number.Value == item)
                    secondDiceAvailable = true;
            }
            if (!firstDiceAvailable)
                d1.Transparent(movingPlayerIsFirst);
            if (!secondDiceAvailable)
                d2.Transparent(movingPlayerIsFirst);
        }

        public void RotateMoveSelectionDices(int dices, bool localPlayerIsFirst)
        {
            if (previousNumbers == dices)
                return;
            gameObject.SetActive(true);

            // Index 0 of the unpacked roll goes to the first player's die, and index 1 goes to the
            // second player's die.
            var numbers = GameUtil.GetDices(dices);
            dice1.SetNumber(new DiceNumber(numbers[0]));
            dice3.SetNumber(new DiceNumber(numbers[1]));

            var dice1XPosition = localPlayerIsFirst ? rightXPosition : leftXPosition;
            var dice2XPosition = localPlayerIsFirst ? leftXPosition : rightXPosition;

            // Jitters the die 1.5 to 2 units left of its side's base position and up to 0.5 units
            // vertically.
            dice1.transform.localPosition = new Vector3(dice1XPosition + Random.Range(-1.5f, -2f), Random.Range(-0.5f, 0.5f), dice1.transform.localPosition.z);
            // The integer Random.Range excludes its maximum, so this picks 0 or 1. The second die
            // in RotateDices gets 2 or 3.
            dice1.Animate(Random.Range(0, 2));
            dice1.Opaque(true);

            dice3.transform.localPosition = new Vector3(dice2XPosition + Random.Range(-1.5f, -2f), Random.Range(-0.5f, 0.5f), dice3.transform.localPosition.z);
            dice3.Animate(Random.Range(0, 2));
            dice3.Opaque(false);

            previousNumbers = dices;
        }

        public void RotateFirstPlayerDices(int originNumbers, int currentNumbers, bool movingPlayerIsFirst, bool localPlayerIsFirst)
        {
            var xPosition = localPlayerIsFirst ? rightXPosition : leftXPosition;
            RotateDices(dice1, dice2, originNumbers, currentNumbers, movingPlayerIsFirst, xPosition);
        }

        public void RotateSecondPlayerDices(int originNumbers, int currentNumbers, bool movingPlayerIsFirst, bool localPlayerIsFirst)
        {
            var xPosition = localPlayerIsFirst ? leftXPosition : rightXPosition;
            RotateDices(dice3, dice4, originNumbers, currentNumbers, movingPlayerIsFirst, xPosition);
        }

        /// <summary>
        /// The dice1 and dice2 parameters hide the fields with the same names, so everything here
        /// acts on the pair that was passed in.
        /// </summary>
        public void RotateDices(Dice dice1, Dice dice2, int originNumbers, int currentNumbers, bool movingPlayerIsFirst, float xPosition)
        {
            gameObject.SetActive(true);
            var originDice = GameUtil.GetDices(originNumbers);
            var currentDices = GameUtil.GetDices(currentNumbers);
            // A null roll returns after the container has already been activated, leaving the dice
            // as they were.
            if (originDice == null)
                return;
            var lastNumbers1 = dice1.Number;
            var lastNumbers2 = dice2.Number;
            var number1 = originDice[0];
            // With two values the second die shows index 1. With any other length it shows index
            // 2.
            var number2 = originDice.Length == 2 ? originDice[1] : originDice[2];
            dice1.SetNumber(new DiceNumber(number1));
            dice2.SetNumber(new DiceNumber(number2));

            // A die is repositioned and animated only when its value changed or was unset, so
            // repeated updates of the same roll do not re-roll it.
            if (lastNumbers1 == null || lastNumbers1.Value != number1)
            {
                dice1.transform.localPosition = new Vector3(xPosition + Random.Range(-1.5f, -2f), Random.Range(-0.5f, 0.5f), dice1.transform.localPosition.z);
                dice1.Animate(Random.Range(0, 2));
            }
            if (lastNumbers2 == null || lastNumbers2.Value != number2)
            {
                dice2.transform.localPosition = new Vector3(xPosition + Random.Range(1.5f, 2f), Random.Range(-0.5f, 0.5f), dice2.transform.localPosition.z);
                dice2.Animate(Random.Range(2, 4));
            }

            // For doubles, the count of remaining values decides the fading. Example: 4 left keeps
            // both opaque. 3 left also keeps both opaque, with dice2's second argument true. 2
            // left fades dice2. 1 left keeps dice1 opaque with its second argument true. 0 left
            // fades both.
            if (originDice[0] == originDice[1])
            {
                if (currentDices == null || currentDices.Length == 0)
                    dice1.Transparent(movingPlayerIsFirst);
                else
                    dice1.Opaque(movingPlayerIsFirst, currentDices.Length == 1);
                if (currentDices == null || currentDices.Length <= 2)
                    dice2.Transparent(movingPlayerIsFirst);
                else
                    dice2.Opaque(movingPlayerIsFirst, currentDices.Length == 3);
            }
            else
            {
                // For a non-double, each die stays opaque only while its own value is still among
                // the remaining dice.
                if (currentDices != null && currentDices.Contains(number1))
                    dice1.Opaque(movingPlayerIsFirst);
                else
                    dice1.Transparent(movingPlayerIsFirst);
                if (currentDices != null && currentDices.Contains(number2))
                    dice2.Opaque(movingPlayerIsFirst);
                else
                    dice2.Transparent(movingPlayerIsFirst);
            }
        }

        public void HideDice()
        {
            // Deactivates the container and also each of the four dice.
            gameObject.SetActive(false);
            // The next first-move roll is shown even when it repeats the hidden one.
            previousNumbers = 0;

            HideFirstPlayerDice();

            HideSecondPlayerDice();
        }

        /// <summary>
        /// Hides only this pair and leaves the container's active state unchanged.
        /// </summary>
        public void HideFirstPlayerDice()
        {
            dice1.gameObject.SetActive(false);
            dice2.gameObject.SetActive(false);
        }

        public void HideSecondPlayerDice()
        {
            dice3.gameObject.SetActive(false);
            dice4.gameObject.SetActive(false);
        }
    }
}
