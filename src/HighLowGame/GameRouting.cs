/*
 * Defines serializable data shapes for lobby and game messages that JsonUtility fills and writes.
 * JsonUtility matches public fields by name, so these field names must equal the JSON keys. Game
 * holds one match's state and participants, and Participant describes each user in it.
 * LobbyMessageData and UpdateGameMessageData wrap games as message content.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HighLowGame
{
    /// <summary>
    /// Used for both create and join requests. A join fills game_id and leaves bank, movesCount and
    /// currencyCode at their defaults.
    /// </summary>
    [System.Serializable]
    public class CreateGameMessageData : GameMessageData
    {
        public long user_id;
        public long club_id;
        public string nickname;
        public string avatar;
        public float bank;
        public int movesCount;
        public int currencyCode;
    }

    /// <summary>
    /// The lobby code treats status 1 or 2 as a game in play. It only lists games that are in
    /// neither status and whose visible flag is true.
    /// </summary>
    [Serializable]
    public class Game
    {
        public long game_id;
        public int status;
        public float bank;

        public int numberOfMoves;
        public int currentMoveIndex;

        public long initiatorId;
        public string gameState = GameState.OpponentWaiting;
        public float playerRate = 1;

        public float firstPlayerAmount;
        public float secondPlayerAmount;
        public float firstPlayerReservedAmount;
        public float secondPlayerReservedAmount;

        public bool firstPlayerIsMoving;

        public string firstPlayerRngHash = "";
        public string secondPlayerRngHash = "";
        public string firstPlayerSalt;
        public string secondPlayerSalt;
        public int rngGenIndex;

        public float winning;
        public bool highSelected;
        public float commission;
        public int currency;

        public int endGameReason;

        public bool visible;

        public List<Participant> participants;

        public GameRngData gameRngData;

        public TournamentData tournamentData;
        public List<long> tournamentPlayers;

        /// <summary>
        /// Returns the first participant that is both a gamer and the initiator, or null if there
        /// is none. The participants list must be non-null, because foreach over null throws.
        /// </summary>
        public Participant GetInitiatorParticipant ()
        {
            foreach (var p in participants)
            {
                if(p.gamer && p.initiator)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetInitiatorParticipant, taking the first gamer that is not the initiator.
        /// </summary>
        public Participant GetOpponentParticipant()
        {
            foreach (var p in participants)
            {
                if (p.gamer && !p.initiator)
                {
                    return p;
                }
            }
            return null;
        }

    }

    [Serializable]
    public class GameRngData
    {
        public int rng_result_1;
        public int rng_result_2;

        public string rng_string_ini_user_1 = "";
        public string rng_string_join_user_1 = "";
        public string rng_string_ini_user_2 = "";
        public string rng_string_join_user_2 = "";
    }

    [Serializable]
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
        public float balance;
        public long club_id;
    }

    /// <summary>
    /// content is the array of games. When success is false, code carries the response code checked
    /// by the lobby handlers.
    /// </summary>
    [Serializable]
    public class LobbyMessageData : BaseMessageData
    {
        public Game[] content;
        public bool success;
        public int code;
    }

    [Serializable]
    public class UpdateGameMessageData : BaseMessageData
    {
        public Game content;
    }
}
