/*
 * Serializable payloads for JsonUtility that extend GameMessageData: a bet with its rate and
 * high/low choice, and a round result with the winner flag and both players' amounts.
 */
using System;
using UnityEngine;

namespace HighLowGame
{
    [Serializable]
    public class PlayerBetMessageData : GameMessageData
    {
        public float rate;
        public bool highSelected;
    }

    [Serializable]
    public class ShowResultMessageData : GameMessageData
    {
        public bool firstPlayerWin = false;
        public float firstPlayerAmount = 0f;
        public float secondPlayerAmount = 0f;
    }
}
