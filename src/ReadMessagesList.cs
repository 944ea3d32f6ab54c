using System;
using System.Collections.Generic;

/// <summary>
/// The read markers of club messages, kept in PlayerPrefs "readMessagesIds".
/// </summary>
[Serializable]
public class ReadMessagesList
{
    public List<ReadMessageData> list = new List<ReadMessageData>();
}
