using System;

/// <summary>
/// A history request for the days from date_start to date_end, as "dd.MM.yyyy".
/// </summary>
[Serializable]
public class GetHistoryRequest : ServerRequest
{
    public string date_start;
    public string date_end;
}
