using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using UnityEngine;
using Xunit;

/// <summary>
/// Another player beside the game under test: signed up and logged in over HTTP, sending its
/// messages to the broker and reading the replies on its own queue, as the game does.
/// </summary>
public sealed class Player : IDisposable
{
    public readonly string Hash;
    public readonly long Id;
    private readonly IConnection connection;
    private readonly IModel channel;
    private readonly BlockingCollection<string> received = new BlockingCollection<string>();

    /// <summary>
    /// Sees each message as it arrives, before WaitFor does.
    /// </summary>
    public Action<string> Received;

    public Player(string phone)
    {
        Hash = Game.SignUp(phone);
        using var http = new HttpClient();
        var login = JsonUtility.FromJson<SetLoginTimeResponse>(Game.Post(http, "service/client/login", "{\"user_hash\":\"" + Hash + "\"}"));
        Id = long.Parse(login.content.rabbit_queue.Substring("user-".Length));
        connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection();
        channel = connection.CreateModel();
        var consumer = new EventingBasicConsumer(channel);
        consumer.Received += (sender, e) =>
        {
            string json = Encoding.UTF8.GetString(e.Body);
            Received?.Invoke(json);
            received.Add(json);
        };
        channel.BasicConsume(login.content.rabbit_queue, true, consumer);
    }

    /// <summary>
    /// Publishes a message with this player's hash and id to a lobby's routing key.
    /// </summary>
    public void Send(string routingKey, string fields)
    {
        string json = "{\"user_hash\":\"" + Hash + "\",\"user_id\":" + Id + ",\"nickname\":\"Player" + Id + "\"," + fields + "}";
        channel.BasicPublish("direct-incoming", routingKey, null, Encoding.UTF8.GetBytes(json));
    }

    /// <summary>
    /// The next message with that action id, skipping others.
    /// </summary>
    public string WaitFor(int actionId, float seconds = 10)
    {
        // The wait is bounded as a whole: pings and other messages do not start it again.
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (received.TryTake(out string json, TimeSpan.FromTicks(Math.Max(0, (deadline - DateTime.UtcNow).Ticks))))
        {
            if (Regex.IsMatch(json, "\"action_id\":" + actionId + "\\b"))
            {
                return json;
            }
        }
        Assert.Fail("no message " + actionId);
        return null;
    }

    /// <summary>
    /// Pings that lobby, so that the server sends this player the lobby's updates.
    /// </summary>
    public void WatchLobby(string routingKey)
    {
        Send(routingKey, "\"action_id\":1022");
        WaitFor(1022);
    }

    /// <summary>
    /// Creates a backgammon game on that lobby and returns its id.
    /// </summary>
    public long CreateBackgammon(string routingKey, float rate, int currency, string more = "")
    {
        Send(routingKey, "\"action_id\":2,\"start_rate\":" + rate + ",\"max_rate_factor\":4,\"currency_code\":" + currency + more);
        return long.Parse(Regex.Match(WaitFor(2), "\"content\":\"?(\\d+)").Groups[1].Value);
    }

    public void Dispose()
    {
        connection.Dispose();
    }
}
