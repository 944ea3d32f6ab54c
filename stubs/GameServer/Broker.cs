// Stand-in for the game's server: its AMQP side. Plain AMQP to the broker; the clients' messages
// come in through exchange "direct-incoming" and the replies go to each player's own queue.
using System.Text;
using System.Text.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace GameServer;

public class Broker
{
    public const string Exchange = "direct-incoming";
    /// <summary>The routing keys the client publishes with, each bound to a queue of the same name.</summary>
    public static readonly string[] IncomingQueues = { "incoming", "incoming-sb", "incoming-lb", "incoming-general" };

    public readonly string Host, User, Password;
    public Action<string, string> Received;

    readonly object sync = new();
    readonly HashSet<string> declared = new();
    IModel channel;

    public Broker(string host, string user, string password)
    {
        Host = host;
        User = user;
        Password = password;
    }

    /// <summary>Connects in the background, retrying every 2 s, then declares the queues of the known users.</summary>
    public void Start(Func<IEnumerable<string>> userQueues) => Task.Run(() =>
    {
        var factory = new ConnectionFactory { HostName = Host, UserName = User, Password = Password, AutomaticRecoveryEnabled = true, TopologyRecoveryEnabled = true, UseBackgroundThreadsForIO = true };
        IConnection connection;
        while (true)
        {
            try
            {
                connection = factory.CreateConnection();
                break;
            }
            catch (Exception e)
            {
                Console.WriteLine($"AMQP broker {Host} not reachable ({e.Message}), retrying in 2 s");
                Thread.Sleep(2000);
            }
        }
        lock (sync)
        {
            channel = connection.CreateModel();
            channel.ExchangeDeclare(Exchange, ExchangeType.Direct, true);
            foreach (var queue in IncomingQueues)
            {
                channel.QueueDeclare(queue, true, false, false, null);
                channel.QueueBind(queue, Exchange, queue);
                var consumer = new EventingBasicConsumer(channel);
                consumer.Received += (sender, e) => OnReceived(queue, e);
                channel.BasicConsume(queue, false, consumer);
            }
            foreach (var queue in userQueues())
                DeclareUserQueue(queue);
        }
        Console.WriteLine($"AMQP connected to {Host}");
    });

    void OnReceived(string queue, BasicDeliverEventArgs e)
    {
        try
        {
            Received?.Invoke(queue, Encoding.UTF8.GetString(e.Body));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AMQP {queue} handling failed: {ex.Message}");
        }
        lock (sync)
            channel.BasicAck(e.DeliveryTag, false);
    }

    /// <summary>
    /// A player's own queue: durable, kept between connections. Declared later if not yet connected.
    /// A queue of the same name from an earlier server run may still hold that run's messages: they
    /// are purged the first time this run declares it.
    /// </summary>
    public void DeclareUserQueue(string queue)
    {
        lock (sync)
        {
            channel?.QueueDeclare(queue, true, false, false, null);
            if (channel != null && declared.Add(queue))
                channel.QueuePurge(queue);
        }
    }

    /// <summary>Sends a message straight to a player's own queue (default exchange).</summary>
    public void Publish(string queue, object message) => PublishJson(queue, JsonSerializer.Serialize(message));

    public void PublishJson(string queue, string json)
    {
        lock (sync)
        {
            if (channel == null)
                return;
            channel.BasicPublish("", queue, null, Encoding.UTF8.GetBytes(json));
        }
        Console.WriteLine($"AMQP -> {queue} {json}");
    }
}
