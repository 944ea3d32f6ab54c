using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("Game+EndsTheServer", "Tests")]

/// <summary>
/// Starts the game as the start does, in a fresh player data folder, and the game server stand-in
/// once for the whole run.
/// </summary>
public static class Game
{
    private static Process server;
    private static readonly List<string> serverLog = new List<string>();
    private static string serverUrl;

    /// <summary>
    /// xunit's framework, which ends the game server stand-in when the run ends (the test host is
    /// ended before its ProcessExit while the clients' broker connections keep it open).
    /// </summary>
    public class EndsTheServer : XunitTestFramework, IDisposable
    {
        public EndsTheServer(IMessageSink sink) : base(sink) { }

        void IDisposable.Dispose()
        {
            server?.Kill();
            Dispose();
        }
    }

    public static string ServerUrl
    {
        get
        {
            if (server == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                serverUrl = "http://127.0.0.1:" + port;
                var info = new ProcessStartInfo("dotnet", "GameServer.dll --http " + serverUrl)
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                server = Process.Start(info);
                server.OutputDataReceived += (s, e) => { lock (serverLog) { if (e.Data != null) serverLog.Add(e.Data); } };
                server.BeginOutputReadLine();
                server.BeginErrorReadLine();
                Assert.True(WaitForLog("AMQP connected", 30) != null, "the game server stand-in did not start");
            }
            return serverUrl;
        }
    }

    /// <summary>
    /// The first line of the server's log that matches, read at least once and waited for up to the timeout.
    /// </summary>
    public static string WaitForLog(string pattern, float seconds)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            lock (serverLog)
            {
                var line = serverLog.FirstOrDefault(l => Regex.IsMatch(l, pattern));
                if (line != null)
                {
                    return line;
                }
            }
            System.Threading.Thread.Sleep(50);
        }
        while (DateTime.UtcNow < until);
        return null;
    }

    /// <summary>
    /// The test's own purchase: the game server stand-in adds a good (type 1 a time bank) to the
    /// user of that phone; it gives none otherwise.
    /// </summary>
    public static void AddGoods(string phone, int productType, int count)
    {
        _ = ServerUrl;
        server.StandardInput.WriteLine("goods " + phone + " " + productType + " " + count);
        Assert.NotNull(WaitForLog(Regex.Escape("Goods for " + phone + ": type " + productType + " x" + count + " -> True"), 10));
    }

    /// <summary>
    /// The test's own tournament, as the game server stand-in's data file gives one (its start in
    /// seconds from now).
    /// </summary>
    public static void AddTournament(string json)
    {
        _ = ServerUrl;
        server.StandardInput.WriteLine("tournament " + json);
        Assert.NotNull(WaitForLog(Regex.Escape("Tournament added: " + json), 10));
    }

    public static void Start(string dataFolder = null, Action<string> prepare = null)
    {
        EngineHost.Reset();
        EngineHost.LogWriter = TextWriter.Null;
        Application.persistentDataPath = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        prepare?.Invoke(Application.persistentDataPath);
        Scenes.Configure(ServerUrl);
        Scenes.Register();
        SceneManager.LoadScene("menu");
        EngineHost.Run(0.1f);
    }

    public static bool Shows(string text, float seconds = 10)
    {
        return EngineHost.RunUntil(() => EngineHost.Screen().Contains(text), seconds);
    }

    public static void Do(string command)
    {
        string answer = EngineHost.Command(command);
        Assert.False(answer.StartsWith("error"), answer);
        EngineHost.Frame();
    }

    /// <summary>
    /// Signs a new phone number up over HTTP, as the sign-in screen does, and returns its hash.
    /// </summary>
    public static string SignUp(string phone)
    {
        using var http = new HttpClient();
        Post(http, "service/guest/send_activation_code", "{\"user_hash\":\"\",\"phone\":\"" + phone + "\"}");
        string code = SmsCode(phone);
        string reply = Post(http, "service/guest/activate", "{\"user_hash\":\"\",\"phone\":\"" + phone + "\",\"sms_code\":\"" + code + "\"}");
        return JsonUtility.FromJson<ServerResponse>(reply).content;
    }

    public static string SmsCode(string phone)
    {
        string line = WaitForLog(Regex.Escape("SMS to " + phone + ": "), 10);
        Assert.NotNull(line);
        return line.Substring(line.LastIndexOf(' ') + 1);
    }

    public static string Post(HttpClient http, string path, string json)
    {
        var response = http.PostAsync(ServerUrl + "/api/" + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        return response.Content.ReadAsStringAsync().Result;
    }
}
