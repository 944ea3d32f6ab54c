/*
 * Calls the overridable Ping every three seconds while the AMQP connection is up; the timer starts
 * full, so the first call comes on the first connected frame.
 */
using UnityEngine;

public class GamesList : MonoBehaviour
{
    public GamesLobbyList gameLobbyList;

    private float lobbyPingTimer = 3f;

    private float lobbyPingDelay = 3f;

    void Update()
    {
        if (AMQPConnectionManager.Instance.IsConnected)
        {
            lobbyPingTimer += Time.deltaTime;

            if (lobbyPingTimer >= lobbyPingDelay)
            {
                lobbyPingTimer = 0f;
                Ping();
            }
        }
    }

    protected virtual void Ping()
    {
    }
}
