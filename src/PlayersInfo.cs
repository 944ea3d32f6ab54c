/*
 * Holds user id, avatar, name and amount for two players and notifies listeners when one side
 * changes. SetupPlayerInfo writes the four fields of the side chosen by firstPlayer, then invokes
 * playerInfoUpdated with this object so listeners read the new values from its fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PlayersInfo : MonoBehaviour
{
    public Action<PlayersInfo> playerInfoUpdated;

    public long firstPlayerUserId;
    public long secondPlayerUserId;
    public string firstPlayerAvatar;
    public string secondPlayerAvatar;
    public string firstPlayerName;
    public string secondPlayerName;
    public float firstPlayerAmount;
    public float secondPlayerAmount;

    public void SetupPlayerInfo(bool firstPlayer, long userId, string avatar, string name, float amount)
    {
        if (firstPlayer)
        {
            firstPlayerUserId = userId;
            firstPlayerAvatar = avatar;
            firstPlayerName = name;
            firstPlayerAmount = amount;
        }
        else
        {
            secondPlayerUserId = userId;
            secondPlayerAvatar = avatar;
            secondPlayerName = name;
            secondPlayerAmount = amount;
        }

        // The ?. skips the call when no listener is attached.
        playerInfoUpdated?.Invoke(this);
    }
}
