/*
 * String names for the game's states, grouped as constants so comparisons share one spelling. Each
 * constant's value equals its name.
 */
using UnityEngine;

namespace HighLowGame
{
    public class GameState
    {
        public const string OpponentWaiting = "OpponentWaiting";
        public const string OpponentConfirmation = "OpponentConfirmation";
        public const string OpponentRoll = "OpponentRoll";
        public const string Bet = "Bet";
        public const string MovingPlayerRoll = "MovingPlayerRoll";
        public const string Result = "Result";
        public const string InitiatorReplenishment = "InitiatorReplenishment";
        public const string JoinReplenishment = "JoinReplenishment";
        public const string StartingAfterRevenge = "StartingAfterRevenge";
        public const string InitiatorRevenge = "InitiatorRevenge";
        public const string JoinRevenge = "JoinRevenge";
        public const string GameEnded = "GameEnded";
    }
}
