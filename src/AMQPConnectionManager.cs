/*
 * Keeps one RabbitMQ connection and consuming channel for the signed-in user, and passes its
 * deliveries into Unity's main loop. Connect reads the host settings from a JSON TextAsset by the
 * server name in NetworkHelper and fills in the user's credentials. It then opens a TLS connection
 * with automatic recovery and consumes the user's own queue with manual acknowledgement. The
 * client's consumer thread only enqueues raw messages; Update drains them each frame into
 * AmqpMessagesMainHandler along with their delivery tags, which BasicAck takes. Update also raises
 * Connected and Disconnected on state changes, shows a connection-problem window after 10 s
 * without messages, and forces a fresh Connect after 15 s. Publish sends to one direct exchange
 * and retries every 3 s until the send goes through.
 */
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using RabbitMQ.Client.MessagePatterns;
using UnityEngine.Networking;
using System.Collections;
using HighLowGame;

/// <summary>
/// Shape of the JSON TextAsset parsed in Connect; JsonUtility fills the public array by field name,
/// so the field name must match the JSON key.
/// </summary>
[Serializable]
public class AMQPConfigurationBundle
{
    public AMQPConfiguration[] AmqpConfiguration;

    /// <summary>
    /// Linear search that returns the first entry whose Name equals name exactly (ordinal,
    /// case-sensitive), or null when none matches.
    /// </summary>
    public AMQPConfiguration GetConfiguration(string name)
    {
        foreach (var configuration in AmqpConfiguration)
        {
            if (configuration.Name.Equals(name))
            {
                return configuration;
            }
        }

        return null;
    }
}
/// <summary>
/// One server entry from the bundle; Connect overwrites Username and Password from UserInfo before
/// use, so the JSON values never reach the connection.
/// </summary>
[Serializable]
public class AMQPConfiguration
{
    public string Name;
    public string Host;
    public string AmqpPort;
    public string WebPort;
    public string VirtualHost;
    public string Username;
    public string Password;
    public int ReconnectInterval;
    public ushort RequestedHeartBeat;
}
public class AMQPConnectionManager : SingletonBehaviour<AMQPConnectionManager>
{
    /// <summary>
    /// Parsed anew on every Connect call.
    /// </summary>
    public TextAsset AmqpConfigurationBundleConfing;

    public const string ralvevexIncomingQueue = "incoming";
    public const string backgammonIncomingQueue = "incoming-sb";
    public const string longBackgammonIncomingQueue = "incoming-lb";
    public const string tournamentIncomingQueue = "incoming-general";
    public AMQPMessagesMainHandler AmqpMessagesMainHandler;

    /// <summary>
    /// Both events are raised from Update on the main thread, and only when ConnectionStateCheck
    /// sees the open state change.
    /// </summary>
    public Action Connected;
    public Action Disconnected;

    ConnectionFactory factory;
    IConnection conn;
    IModel channel;
    string consumerTag;

    /// <summary>
    /// When false, BasicAck returns false without acking; with prefetch 1 set in Connect, the
    /// broker then delivers nothing more on that channel.
    /// </summary>
    public bool ackMessage = true;

    private float lastMessageTime;
    /// <summary>
    /// Write-only hook for restarting the silence timer that Update compares with Time.time;
    /// setting it to Time.time postpones both the 10 s window and the 15 s reconnect.
    /// </summary>
    public float LastMessageTime
    {
        set { lastMessageTime = value; }
    }

    public bool IsConnected
    {
        get { return conn != null && conn.IsOpen && channel != null && channel.IsOpen; }
    }

    private void OnDestroy()
    {
        Disconnect();
    }
    public void Connect()
    {
        // Drops any one-second retry left by a failed attempt, so manual calls and retries don't
        // stack up.
        CancelInvoke("Connect");
        // Any previous channel and connection are closed first, so each call leaves at most one
        // live consumer; a connection in its automatic recovery is not open, and closing it ends the
        // recovery.
        if (channel != null && channel.IsOpen)
            channel.Close();

        if (conn != null)
            conn.Close();

        channel = null;
        conn = null;

        Debug.Log("AMQP Connect to server: " + NetworkHelper.rabbitMQServerName);
        // The entry is picked by the server name chosen in NetworkHelper.
        var bundle = JsonUtility
            .FromJson<AMQPConfigurationBundle>(AmqpConfigurationBundleConfing.text);
        AMQPConfiguration config = bundle.GetConfiguration(NetworkHelper.rabbitMQServerName);

        config.Username = UserInfo.RabbitLogin;
        Debug.Log("Username: " + config.Username);
        config.Password = UserInfo.RabbitPassword;

        factory = new ConnectionFactory();
        factory.Ssl.Enabled = true;
        factory.Ssl.ServerName = config.Host;
        // TLS uses the host as ServerName for certificate name checks; the callback accepts the
        // certificate only when the platform reports no policy errors.
        factory.Ssl.CertificateValidationCallback = (sender, certificate, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
        factory.RequestedHeartbeat = config.RequestedHeartBeat;
        factory.HostName = config.Host;
        factory.UserName = config.Username;
        factory.Password = config.Password;
        // With automatic and topology recovery, the client reopens the connection, channel and
        // consumer itself after a drop; Update's 15 s silence check is the fallback. The
        // connection timeout is 30000 ms.
        factory.AutomaticRecoveryEnabled = true;
        factory.TopologyRecoveryEnabled = true;
        factory.RequestedConnectionTimeout = 30000;

        try
        {
            // On failure, conn and channel stay null, which keeps ConnectionStateCheck idle, and
            // Invoke runs the whole method again after 1 s.
            conn = factory.CreateConnection();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            Debug.Log("Invoke connect after 1 sec");
            Invoke("Connect", 1f);
            return;
        }
        channel = conn.CreateModel();
        // Prefetch one: the broker withholds the next delivery until the current one is acked, so
        // messages arrive one at a time.
        channel.BasicQos(0, 1, false);

        // subscribe user
        Debug.Log("Subscribe to queue: " + UserInfo.SelfQueue);

        var consumer = new EventingBasicConsumer(channel);
        consumer.Received += ConsumerOnReceived;
        // autoAck is false, so every delivery must be acked through BasicAck with its tag.
        consumerTag = channel.BasicConsume(UserInfo.SelfQueue, false, consumer);
    }

    /// <summary>
    /// Hand-off from the client's consumer thread, which enqueues here, to the Unity main thread,
    /// which dequeues in HandleMessages.
    /// </summary>
    ConcurrentQueue<MessageData> messages = new ConcurrentQueue<MessageData>();

    /// <summary>
    /// Runs on the client's thread, so it only decodes the body as UTF-8 and queues it with its
    /// delivery tag, touching no Unity API.
    /// </summary>
    private void ConsumerOnReceived(object ch, BasicDeliverEventArgs ea)
    {
        try
        {
            messages.Enqueue(new MessageData
            {
                messageJson = Encoding.UTF8.GetString(ea.Body),
                deliveryTag = ea.DeliveryTag
            });
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// The fields are closed but not nulled, so a later Update sees them closed and
    /// ConnectionStateCheck raises Disconnected.
    /// </summary>
    public void Disconnect()
    {
        if (channel != null && channel.IsOpen)
            channel.Close();
        if (conn != null)
            conn.Close();
    }
    private void Update()
    {
        // Until the user has a non-zero id nothing runs, and received messages stay in the queue.
        if (UserDataManager.Instance.id == 0)
        {
            return;
        }

        // Checked before HandleMessages drains the queue, because afterwards the count would be
        // zero and new arrivals would not refresh the timer.
        if (messages.Count > 0)
        {
            lastMessageTime = Time.time;
            if(connectionProblemWindowWasShow)
            {
                HideConnectionProblemWindow();
            }
        }

        ConnectionStateCheck();
        HandleMessages();

        // Example: last message at 100 s; at 110.1 s the window is shown once; at 115.1 s the
        // timer resets to 115.1 and Connect runs if the network is reachable. A silent link is
        // therefore retried every 15 s, and the window stays up until a message arrives.
        var silentSeconds = Time.time - lastMessageTime;

        if (silentSeconds > 10 && !connectionProblemWindowWasShow)
        {
            ShowConnectionProblemWindow();
        }

        if (silentSeconds > 15)
        {
            lastMessageTime = Time.time;

            // With no network the timer is still reset, so this check repeats every 15 s without
            // reconnecting.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                Debug.LogError("Autorecovery connection problem. Manual reconnection");
                Connect();
            }
        }
        
    }

    public ConnectionProblemWindowManager connectionProblemWindowManager;
    bool connectionProblemWindowWasShow;

    private void ShowConnectionProblemWindow()
    {
        Debug.Log("Show connection problem window");
        connectionProblemWindowWasShow = true;
        connectionProblemWindowManager.ShowWindow();
    }

    private void HideConnectionProblemWindow()
    {
        Debug.Log("Hide connection problem window");
        connectionProblemWindowWasShow = false;
        connectionProblemWindowManager.HideWindow();
    }

    /// <summary>
    /// The last state reported through the events; it starts false, so the first open connection
    /// raises Connected.
    /// </summary>
    bool connected;

    /// <summary>
    /// Edge detector: does nothing while conn or channel is null, as after a failed Connect.
    /// </summary>
    private void ConnectionStateCheck()
    {
        if (conn == null || channel == null)
            return;
        if (connected)
        {
            if (!conn.IsOpen || !channel.IsOpen)
            {
                connected = false;
                OnDisconnected();
            }
        }
        else
        {
            if (!connected)
                if (conn.IsOpen && channel.IsOpen)
                {
                    connected = true;
                    OnConnected();
                }
        }
    }

    /// <summary>
    /// Drains every queued message in arrival order on the main thread; a false result from the
    /// handler is only logged, and the loop goes on.
    /// </summary>
    private void HandleMessages()
    {
        MessageData message = null;

        while (messages.TryDequeue(out message))
        {
            if (message != null)
            {
                if (!AmqpMessagesMainHandler.HandleMessage(message.messageJson, message.deliveryTag))
                {
                    Debug.Log("MessageAck error");
                }
            }
        }
    }

    public void OnConnected()
    {
        if (Connected != null)
        {
            Connected.Invoke();
        }
    }

    public void OnDisconnected()
    {
        if (Disconnected != null)
        {
            Disconnected.Invoke();
        }
    }

    /// <summary>
    /// Returns false when acking is switched off or the channel throws, for example when it is
    /// closed; a delivery tag belongs to the channel that delivered it.
    /// </summary>
    public bool BasicAck(ulong deliveryTag, bool multiple)
    {
        if (!ackMessage)
        {
            return false;
        }

        try
        {
            channel.BasicAck(deliveryTag, multiple);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Basic Ack error. " + e.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Sends the message as UTF-8 to the "direct-incoming" exchange, not mandatory and with no
    /// properties; if the link is down or the send throws, a retry is scheduled.
    /// </summary>
    public void Publish(string routingKey, string message)
    {
        if (channel != null && conn != null && channel.IsOpen && conn.IsOpen)
        {
            try
            {
                channel.BasicPublish(
                    "direct-incoming",
                    routingKey,
                    false,
                    null,
                    Encoding.UTF8.GetBytes(message));
                return;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"MESSAGE: {message}, PUBLISH EXCEPTION: {ex}, PUBLISH AGAIN");
                StartCoroutine(PublishAgain(routingKey, message));
            }
        }
        else
        {
            Debug.LogWarning($"MESSAGE: {message}, NO CONNECTION, PUBLISH AGAIN");
            StartCoroutine(PublishAgain(routingKey, message));
        }
    }
 

    /// <summary>
    /// Waits 3 s and calls Publish again, which may schedule yet another retry. Coroutines stop
    /// when this object is disabled or destroyed, and a retried message can go out after messages
    /// published later.
    /// </summary>
    IEnumerator PublishAgain(string routingKey, string message)
    {
        yield return new WaitForSeconds(3f);
        Publish(routingKey, message);
    }
}

/// <summary>
/// One delivery as queued by ConsumerOnReceived: the decoded body and the delivery tag used to ack
/// it.
/// </summary>
public class MessageData
{
    public string messageJson;
    public ulong deliveryTag;
}
