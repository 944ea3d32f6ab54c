using ShortBackgammon;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared game state deserialised with JsonUtility; public field names have to match the server's
/// JSON keys.
/// </summary>
[System.Serializable]
public class BackgammonGame
{
    //игра

    /// <summary>
    /// ID игры
    /// </summary>
    public long game_id;

    /// <summary>
    /// Количество секунд отведённых на весь Time Bank
    /// </summary>
    public float gameTimeBank;

    /// <summary>
    /// Количество секунд на ход
    /// </summary>
    public float moveTime;

    /// <summary>
    /// Сумма ставки
    /// </summary>
    public float startRate;

    /// <summary>
    /// Приватная ли игра.
    /// False - публичная игра
    /// True - приватная игра
    /// </summary>
    public bool privateGame;

    /// <summary>
    /// Множитель выигрыша в игре
    /// </summary>
    public int rateFactor;

    /// <summary>
    /// Максимально возможное значение, которого может достигнуть rateFactor
    /// </summary>
    public int maxRateFactor;

    /// <summary>
    /// Множитель выигрыша/проигрыша
    /// </summary>
    public int lossFactor;

    /// <summary>
    /// ID юзера, который является инициатором игры
    /// </summary>
    public long initiatorId;

    /// <summary>
    /// Ходит ли сейчас первый игрок (инициатор)
    /// </summary>
    public bool firstPlayerIsMoving;
    //конец игра

    /// <summary>
    /// Процент комиссии
    /// </summary>
    public float commission;

    /// <summary>
    /// Какую валюту используют юзеры
    /// </summary>
    public int currency;

    /// <summary>
    /// Присутствует ли в игре первый игрок
    /// </summary>
    public bool firstPlayerInGame;

    /// <summary>
    /// Присутствует ли в игре второй игрок
    /// </summary>
    public bool secondPlayerInGame;

    /// <summary>
    /// Доступные средства юзера
    /// </summary>
    public float firstPlayerAmount;
    /// <summary>
    /// Amount available to the joined player; the summary above describes the first player's
    /// matching field.
    /// </summary>
    public float secondPlayerAmount;

    /// <summary>
    /// Зарезервированные под ставки средства юзера
    /// </summary>
    public float firstPlayerReservedAmount;
    /// <summary>
    /// Amount reserved for bets by the joined player.
    /// </summary>
    public float secondPlayerReservedAmount;

    /// <summary>
    /// Видна ли игра в лобби: true - видна, false - не видна.
    /// </summary>
    public bool visible;

    /// <summary>
    /// Соль первого игрока
    /// </summary>
    public string firstPlayerSalt;

    /// <summary>
    /// Соль второго игрока
    /// </summary>
    public string secondPlayerSalt;

    /// <summary>
    /// Количество доступных значений костей на текущем ходу
    /// </summary>
    public int diceNumbers;

    /// <summary>
    /// Доступен ли Undo на текущем ходу
    /// </summary>
    public bool undoAvailable;

    /// <summary>
    /// The value -1 stays in place until the server sends a status.
    /// </summary>
    public int status = -1;
    public GameRngData gameRngData;

    public List<Participant> participants;

    public List<long> tournamentPlayers;

    public long winnerId;

    /// <summary>
    /// Был ли сделан последний дабл первым игроком
    /// </summary>
    public bool lastDoubleByFirstPlayer;

    /// <summary>
    /// The hashes start as empty strings rather than null, so string comparisons still work before
    /// the server sends one.
    /// </summary>
    public string firstPlayerRngHash = "";
    public string secondPlayerRngHash = "";

    /// <summary>
    /// Была ли использована опция бобра
    /// </summary>
    public bool beaverWasUsed;

    /// <summary>
    /// Был ли применён автодабл
    /// </summary>
    public bool autoDoubleWasUsed;

    /// <summary>
    /// Правило Джакоби
    /// </summary>
    public bool jacobyRule;

    /// <summary>
    /// Бобр допустим
    /// </summary>
    public bool beaverRule;

    /// <summary>
    /// Автодабл допустим
    /// </summary>
    public bool autoDoubleRule;
    /// <summary>
    /// For high-low games the value is one of the HighLowEndGameReason codes.
    /// </summary>
    public int endGameReason;
    public long currentServerTime;

    public int rngGenIndex;

    public MatchData matchData;
    public TournamentData tournamentData;

    /// <summary>
    /// Состояние игры
    /// </summary>
    public string gameState = "OpponentWaiting";

    /// <summary>
    /// Получить параметры участника-инициатора
    /// </summary>
    /// <returns></returns>
    public Participant GetInitiatorParticipant()
    {
        // Returns the first participant that is both a gamer and the initiator, or null;
        // participants must not be null.
        foreach (Participant participant in participants)
        {
            if (participant.gamer && participant.initiator)
            {
                return participant;
            }
        }

        return null;
    }

    /// <summary>
    /// Получить параметры присоединившегося участника (соперника)
    /// </summary>
    /// <returns></returns>
    public Participant GetJoinParticipant()
    {
        // Returns the first gamer who is not the initiator, or null while nobody has joined.
        foreach (Participant participant in participants)
        {
            if (participant.gamer && !participant.initiator)
            {
                return participant;
            }
        }

        return null;
    }

    public Participant GetLocalParticipant()
    {
        foreach (Participant participant in participants)
        {
            // Compared by user id, so a local spectator is also returned.
            if (participant.user_id == UserDataManager.Instance.id)
            {
                return participant;
            }
        }

        return null;
    }

    public List<Participant> GetSpectators()
    {
        List<Participant> result = new List<Participant>();

        foreach (Participant participant in participants)
        {
            // Spectators who have disconnected are left out.
            if (!participant.gamer && participant.connected)
            {
                result.Add(participant);
            }
        }

        return result;
    }

    public List<Participant> GetGamers()
    {
        List<Participant> result = new List<Participant>();

        foreach (Participant participant in participants)
        {
            if (participant.gamer)
            {
                result.Add(participant);
            }
        }

        return result;
    }

    /// <summary>
    /// firstPlayerIsMoving always refers to the initiator, so this picks the initiator or the
    /// joined gamer; it returns null when the matching gamer is missing.
    /// </summary>
    public Participant GetMovingPlayer()
    {
        foreach (Participant participant in participants)
        {
            if (participant.gamer)
            {
                if (firstPlayerIsMoving && participant.initiator || !firstPlayerIsMoving && !participant.initiator)
                {
                    return participant;
                }
            }
        }

        return null;
    }

    public bool HasDiceNumbers
    {
        get
        {
            return diceNumbers > 0;
        }
    }
}
