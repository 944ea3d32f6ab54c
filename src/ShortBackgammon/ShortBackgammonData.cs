/*
 * Declares the message shapes for backgammon create, join, state-update and chip-action requests.
 * GameMessageData and BaseMessageData supply the shared fields. Unity's JsonUtility maps public
 * field names directly to JSON keys, which is why the fields use snake_case.
 */
using SharedBackgammon;

namespace ShortBackgammon
{
    /// <summary>
    /// The lobby handler also uses this class for join and spectator-join requests and for parsing
    /// create replies, where it reads the tournament fields.
    /// </summary>
    [System.Serializable]
    public class CreateGameMessageDataShort : GameMessageData
    {
        public long user_id;

        public long club_id;

        public string nickname;

        public string avatar;

        public float start_rate;

        public int max_rate_factor;

        public bool private_game;

        public int currency_code;

        public bool beaver_rule;

        public bool auto_double_rule;

        /// <summary>
        /// Defaults to true, so every message built from this class sends true unless the field is
        /// changed.
        /// </summary>
        public bool jacoby_rule = true;

        public int points;

		public string tournament_name;

		public long tournament_id;

		public long tournament_start;
    }

    /// <summary>
    /// Unlike the short variant, it has no auto-double or Jacoby fields.
    /// </summary>
    [System.Serializable]
    public class CreateGameMessageDataLong : GameMessageData
    {
        public long user_id;

        public long club_id;

        public string nickname;

        public string avatar;

        public float start_rate;
        
        public bool private_game;

        public int currency_code;

        public int max_rate_factor;

        public bool beaver_rule;

        public int points;
    }

    [System.Serializable]
    public class UpdateShortGameMessageData : BaseMessageData
    {
        /// <summary>
        /// Holds the full game state passed to the short controller's UpdateGameState.
        /// </summary>
        public ShortBackgammonGame content;
    }

    [System.Serializable]
    public class UpdateLongGameMessageData : BaseMessageData
    {
        public LongBackgammonGame content;
    }

    public class ChipDiscardRequestData : GameMessageData
    {
        public int chipIndex;
    }

    public class ChipMoveRequestData : GameMessageData
    {
        public int chipIndex;
        /// <summary>
        /// Together with chipIndex, it names the chip to move and its target cell.
        /// </summary>
        public int toCellIndex;
    }
}
