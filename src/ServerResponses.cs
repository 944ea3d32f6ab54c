/*
 * Serializable JSON shapes for requests and for the common success, code and content reply.
 */
using UnityEngine;

[System.Serializable]
public class ServerRequest
{
    public string user_hash;
}

[System.Serializable]
public class ClubServerRequest: ServerRequest
{
    public string club_hash;
}

[System.Serializable]
public class ServerResponse
{
    public bool success;
    public int code = 99;
    public string content;
}
