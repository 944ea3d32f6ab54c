using System;

/// <summary>
/// A tournament in the hall list and lobby replies (2004 to 2007).
/// </summary>
[Serializable]
public class Tournament
{
}
