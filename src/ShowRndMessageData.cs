using System;

/// <summary>
/// Message 1019: content is the delay in seconds before the random slider shows, and code is the
/// generation index.
/// </summary>
[Serializable]
public class ShowRndMessageData : BaseMessageData
{
    public int code;
    public float content;
}
