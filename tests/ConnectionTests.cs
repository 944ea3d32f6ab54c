/*
 * Drives the client against a live message broker and checks from outside, through a second broker
 * connection, how it consumes its own queue and how it recovers. Each test signs up a user, starts
 * the client with that user's stored hash and waits for AMQPConnectionManager to connect. The
 * second test reads the manager's private conn field by reflection, finds that connection by its
 * local port and has rabbitmqctl close it, so the client's automatic recovery and a manual Connect
 * overlap.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using RabbitMQ.Client;
using UnityEngine;
using Xunit;

/// <summary>
/// The broker connection after login, with the broker that .ci/run starts.
/// </summary>
public class ConnectionTests
{
    [Fact]
    public void ConnectsConsumesOwnQueueAndWarnsWhenMessagesStop()
    {
        string hash = Game.SignUp("+79005550002");
        Game.Start(prepare: folder => PlayerPrefs.SetString("user_hash", hash));
        // The queue name is read only after the connection is up, since the client's own queue
        // exists only from then on.
        Assert.True(EngineHost.RunUntil(() => AMQPConnectionManager.Instance.IsConnected, 20));
        Assert.Equal("user-", UserInfo.SelfQueue.Substring(0, 5));

        // No pings, no replies: after 10 silent seconds the menu shows the connection problem.
        Object.FindObjectOfType<TournamentLobbyMessagesHandler>().enabled = false;
        Assert.True(Game.Shows("InternetConnectionErrorPopup/messageText", 15));

        var factory = new ConnectionFactory { HostName = "localhost" };
        using (var connection = factory.CreateConnection())
        using (var channel = connection.CreateModel())
        {
            foreach (var place in new[] { 3, 4 })
            {
                // The two messages differ only in place and tournament name, 3 and then 4, so the
                // popup text shows which one was handled last.
                string json = "{\"action_id\":2019,\"game_type\":0,\"current_server_time\":1,\"content\":{\"tournamentName\":\"Cup " + place + "\",\"placeNumber\":" + place + "}}";
                // The empty exchange name is AMQP's default exchange, which routes the message
                // straight to the queue named by the routing key.
                channel.BasicPublish("", UserInfo.SelfQueue, false, null, Encoding.UTF8.GetBytes(json));
            }
            // The second message comes only once the first is acked (prefetch 1).
            Assert.True(Game.Shows("TournamentPrizePopupController/tournamentNameText \"Cup 4\""));
            Assert.DoesNotContain("InternetConnectionErrorPopup", EngineHost.Screen());
            // A message count of zero means the client acked both messages rather than leaving
            // them queued.
            Assert.True(EngineHost.RunUntil(() => channel.QueueDeclarePassive(UserInfo.SelfQueue).MessageCount == 0, 5));
        }
    }

    [Fact]
    public void AReconnectDuringTheAutomaticRecoveryEndsItAndLeavesOneConsumer()
    {
        string hash = Game.SignUp("+79005550024");
        Game.Start(prepare: folder => PlayerPrefs.SetString("user_hash", hash));
        Assert.True(EngineHost.RunUntil(() => AMQPConnectionManager.Instance.IsConnected, 20));
        var conn = (IConnection)typeof(AMQPConnectionManager).GetField("conn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AMQPConnectionManager.Instance);

        // The broker drops the connection, whose automatic recovery waits 5 s; the silent period's
        // reconnect comes meanwhile.
        string pid = Rabbitmqctl("list_connections pid peer_port").Split('\n').Select(l => l.Split('\t'))
            .First(f => f.Length == 2 && f[1].Trim() == conn.LocalPort.ToString())[0];
        // close_connection takes the pid found by matching the peer port, plus a reason text; the
        // wait after it lets the client's own connection object see the close.
        Rabbitmqctl("close_connection \"" + pid + "\" dropped");
        Assert.True(EngineHost.RunUntil(() => !conn.IsOpen, 5));
        // Connect is called while recovery is still waiting; running 8 s then lets the 5 s
        // recovery delay pass as well.
        AMQPConnectionManager.Instance.Connect();
        EngineHost.Run(8);

        using (var connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection())
        using (var channel = connection.CreateModel())
        {
            // Exactly one consumer shows that recovery and the reconnect did not each register
            // their own.
            Assert.Equal(1u, channel.QueueDeclarePassive(UserInfo.SelfQueue).ConsumerCount);
        }
        Assert.True(AMQPConnectionManager.Instance.IsConnected);
    }

    private static string Rabbitmqctl(string arguments)
    {
        // -q keeps the output to the table rows, and standard output is read to the end before
        // WaitForExit so a full pipe cannot block the process.
        using var process = Process.Start(new ProcessStartInfo("rabbitmqctl", "-q " + arguments) { RedirectStandardOutput = true });
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
