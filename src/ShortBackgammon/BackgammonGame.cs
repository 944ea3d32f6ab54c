/*
 * Serializable data model of one backgammon game, plus read-only helpers that pick participants
 * out of it. Game keeps the game's settings, money amounts, random-number data and current state
 * as public fields. Every helper scans the participants list in order, using the gamer flag to
 * tell players from spectators and the initiator flag to tell the first player from the second.
 * GameState supplies the string values that gameState is compared against. The helpers enumerate
 * participants directly, so the list must be assigned before any of them is called.
 */
using System.Collections.Generic;

namespace ShortBackgammon
{
    [System.Serializable]
    public class Game
    {
        public long game_id;
        public long tournamentId;
        public float startRate;
        public int status = -1;
        public bool privateGame;
        public int rateFactor;
        public int maxRateFactor;
        public int lossFactor;
        public long initiatorId;
        public bool firstPlayerIsMoving;
        public float commission;
        public int currency;
        public bool firstPlayerInGame;
        public bool secondPlayerInGame;
        public float firstPlayerAmount;
        public float secondPlayerAmount;
        public float firstPlayerReservedAmount;
        public float secondPlayerReservedAmount;
        public bool visible;
        public string firstPlayerSalt;
        public string secondPlayerSalt;
        public int diceNumbers;
        public bool undoAvailable;
        public GameRngData gameRngData;
        public string firstPlayerRngHash = "";
        public string secondPlayerRngHash = "";
        /// <summary>
        /// Holds one of the GameState strings. A freshly constructed game starts as
        /// OpponentWaiting.
        /// </summary>
        public string gameState = GameState.OpponentWaiting;
        /// <summary>
        /// Every helper below loops over this list, so a null list makes each of them throw.
        /// </summary>
        public List<Participant> participants;
        public long winnerId;
        public bool lastDoubleByFirstPlayer;
        public bool beaverWasUsed;
        public bool autoDoubleWasUsed;
        public bool jacobyRule;
        public bool beaverRule;
        public bool autoDoubleRule;
        public int endGameReason;
        public long currentServerTime;
        public int rngGenIndex;
        public MatchData matchData;
        /// <summary>
        /// Returns the first participant that is both a gamer and the initiator. A spectator
        /// flagged as initiator is skipped. Returns null when no such participant exists.
        /// </summary>
        public Participant GetInitiatorParticipant()
        {
            foreach (Participant participant in participants)
            {
                if (participant.gamer && participant.initiator)
                    return participant;
            }
            return null;
        }
        /// <summary>
        /// Returns the first gamer whose initiator flag is false, so spectators are never returned.
        /// </summary>
        public Participant GetJoinParticipant()
        {
            foreach (Participant participant in participants)
            {
                if (participant.gamer && participant.initiator == false)
                    return participant;
            }
            return null;
        }
        /// <summary>
        /// Matches by user_id only and does not check gamer, so a watching user gets their
        /// spectator entry back.
        /// </summary>
        public Participant GetLocalParticipant()
        {
            foreach (Participant participant in participants)
            {
                if (participant.user_id == UserDataManager.Instance.id)
                    return participant;
            }
            return null;
        }
        /// <summary>
        /// Builds a new list on each call with the non-gamers that are still connected. Returns an
        /// empty list, never null, when there are none.
        /// </summary>
        public List<Participant> GetSpectators()
        {
            List<Participant> spectators = new List<Participant>();
            foreach (Participant participant in participants)
            {
                if (participant.gamer == false && participant.connected == true)
                    spectators.Add(participant);
            }
            return spectators;
        }
        /// <summary>
        /// Unlike GetSpectators, connection state is ignored here.
        /// </summary>
        public List<Participant> GetGamers()
        {
            List<Participant> gamers = new List<Participant>();
            foreach (Participant participant in participants)
            {
                if (participant.gamer)
                    gamers.Add(participant);
            }
            return gamers;
        }
        public Participant GetMovingPlayer()
        {
            foreach (Participant participant in participants)
            {
                if (participant.gamer)
                {
                    // Example: firstPlayerIsMoving true picks the initiator gamer, and false picks
                    // the gamer that is not the initiator.
                    if ((firstPlayerIsMoving && participant.initiator) || (!firstPlayerIsMoving && !participant.initiator))
                        return participant;
                }
            }
            return null;
        }
        public bool HasDiceNumbers
        {
            get
            {
                // Only a positive value counts, so 0 or a negative value reports false.
                return diceNumbers > 0;
            }
        }
    }

    [System.Serializable]
    public class GameRngData
    {
        public int rng_result;
        public string rng_string_ini_user = "";
        public string rng_string_join_user = "";
    }

    /// <summary>
    /// Participant entry. The gamer flag separates players from spectators, and the initiator flag
    /// marks the first player.
    /// </summary>
    [System.Serializable]
    public class Participant
    {
        public string user_hash;
        public long user_id;
        public string nickname;
        public string avatar;
        public bool gamer;
        public bool initiator;
        public bool winner;
        public bool connected;
        public long lastPingTime;
        public long disconnectTime;
        public float balance;
        public long club_id;
        public long moveEndTime;
        public long gameTimeBank;
        public int winPoints;
    }

    /// <summary>
    /// Each value equals its constant's name. Comparisons against gameState are plain string
    /// equality, so changing a value changes what matches.
    /// </summary>
    public class GameState
    {
        public const string OpponentWaiting = "OpponentWaiting";
        public const string OpponentConfirmation = "OpponentConfirmation";
        public const string FirstMoveDiceGeneration = "FirstMoveDiceGeneration";
        public const string DiceGeneration = "DiceGeneration";
        public const string PlayerMove = "PlayerMove";
        public const string FirstPlayerDoubling = "FirstPlayerDoubling";
        public const string SecondPlayerDoubling = "SecondPlayerDoubling";
        public const string StartingAfterRevenge = "StartingAfterRevenge";
        public const string InitiatorRevenge = "InitiatorRevenge";
        public const string JoinRevenge = "JoinRevenge";
        public const string GameEnded = "GameEnded";
        public const string MatchGameEnded = "MatchGameEnded";
        public const string ResetRngIndex = "ResetRngIndex";
    }
}
