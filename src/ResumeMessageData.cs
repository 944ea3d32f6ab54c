using System;

/// <summary>
/// Reply with code 1050: the user still has an unfinished game, and content says which one.
/// </summary>
[Serializable]
public class ResumeMessageData : BaseMessageData
{
    public ResumeGame content;

    [Serializable]
    public class ResumeGame
    {
        public long game_id;
        public int currency;
        public long club_id;
    }
}
