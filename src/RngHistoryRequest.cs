/// <summary>
/// Declares data holders for dice history. RngHistoryRequest carries a game id, a user hash and an
/// array of RngMove entries, each built from four strings. RngHistoryItem holds a result and four
/// strings that start empty.
/// </summary>
[System.Serializable]
class RngHistoryRequest
{
    public long game_id;
    public RngMove[] moves;
    public string user_hash = "";
}

[System.Serializable]
class RngMove
{
    public string ts;
    public string line_f;
    public string line_s;
    public string result;

    public RngMove(string ts, string line_f, string line_s, string result)
    {
        this.ts = ts;
        this.line_f = line_f;
        this.line_s = line_s;
        this.result = result;
    }
}

public class RngHistoryItem
{
    public int rng_result;
    public string rng_hash_string_ini_user = "";
    public string rng_hash_string_join_user = "";
    public string rng_string_ini_user = "";
    public string rng_string_join_user = "";
}
